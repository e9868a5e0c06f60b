namespace Belbeno.Oik.Modules.Events.Documents.Alerts;

using System.Windows.Controls;
using AppBaseNs.ShellServices;

/// <summary>
/// Логика взаимодействия для AlertsToolsView.xaml
/// </summary>
internal partial class AlertsToolsView : UserControl
{
    public AlertsToolsView()
    {
        InitializeComponent();
    }
}
