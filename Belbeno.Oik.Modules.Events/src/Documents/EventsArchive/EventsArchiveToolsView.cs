/*
 * Code-behind for a WPF user control; its constructor only loads the control's markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    internal partial class EventsArchiveToolsView : UserControl
    {
        public EventsArchiveToolsView()
        {
            InitializeComponent();
        }
    }
}
