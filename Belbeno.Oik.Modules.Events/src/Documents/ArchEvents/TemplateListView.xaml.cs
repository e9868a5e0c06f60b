using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents {
    public partial class TemplateListView: UserControl {
        /// <summary>
        /// InitializeComponent is called here, so the XAML content is loaded through this
        /// constructor.
        /// </summary>
        public TemplateListView() {
            InitializeComponent();
        }
    }
}
