using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents {
    internal partial class ArchEventsToolsView: UserControl {
        /// <summary>
        /// InitializeComponent is called here, so the XAML content is loaded through this
        /// constructor.
        /// </summary>
        public ArchEventsToolsView() {
            InitializeComponent();
        }
    }
}
