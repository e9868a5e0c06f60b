using System.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs.Overview;

/// <summary>
/// Логика взаимодействия для ToolsView.xaml
/// </summary>
internal partial class ToolsView : UserControl
{
    public ToolsView() { InitializeComponent(); }
}
