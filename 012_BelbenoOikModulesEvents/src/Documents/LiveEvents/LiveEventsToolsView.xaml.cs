using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.LiveEvents
{
    internal partial class LiveEventsToolsView : UserControl
    {
        /// <summary>
        /// The constructor does not call InitializeComponent, so no XAML content is loaded into
        /// this control.
        /// </summary>
        public LiveEventsToolsView()
        {
        }
    }
}
