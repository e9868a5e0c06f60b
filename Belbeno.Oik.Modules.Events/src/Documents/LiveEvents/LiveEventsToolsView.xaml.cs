using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.LiveEvents
{
    internal partial class LiveEventsToolsView : UserControl
    {
        /// <summary>
        /// The constructor calls InitializeComponent, so the XAML content is loaded into this
        /// control.
        /// </summary>
        public LiveEventsToolsView()
        {
            InitializeComponent();
        }
    }
}
