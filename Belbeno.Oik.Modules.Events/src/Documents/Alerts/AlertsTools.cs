/*
 * Tools panel that pairs AlertsDocumentViewModel with AlertsToolsView through the CustomTools
 * base.
 */
namespace Belbeno.Oik.Modules.Events.Documents.Alerts;

using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

internal sealed class AlertsTools : CustomTools<AlertsDocumentViewModel, AlertsToolsView>
{
    internal AlertsTools(AlertsDocumentViewModel owner) : base(owner)
    {
    }
}
