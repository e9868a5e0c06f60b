using System.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs.Overview;

/// <summary>
/// Логика взаимодействия для ToolsView.xaml
/// </summary>
internal partial class ToolsView : UserControl
{
    /// <summary>
    /// Has no InitializeComponent call, so markup content is not loaded.
    /// </summary>
    public ToolsView() { }
}
