/*
 * Code-behind for the quick tag list side document; it only loads its XAML.
 */
namespace AppBaseNs.Ui.SideDocuments.QuickTmTagList
{
    public partial class QuickTmTagListDocumentView
    {
        public QuickTmTagListDocumentView()
        {
            InitializeComponent();
        }
    }
}
