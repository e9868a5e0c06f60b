/*
 * Code-behind of a WPF view that only loads its markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.WorkspaceSettings
{
    public partial class WorkspaceSettingsDocumentView : UserControl
    {
        public WorkspaceSettingsDocumentView()
        {
            InitializeComponent();
        }
    }
}
