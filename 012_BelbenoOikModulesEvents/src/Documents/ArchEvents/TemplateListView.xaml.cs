using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents {
    public partial class TemplateListView: UserControl {
        /// <summary>
        /// InitializeComponent is not called here, so the XAML content is not loaded through this
        /// constructor.
        /// </summary>
        public TemplateListView() {
        }
    }
}
