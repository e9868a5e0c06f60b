/*
 * Code-behind for the widget editor side document; it only loads its XAML.
 */
namespace AppBaseNs.Ui.SideDocuments.WidgetEditor
{
    public partial class WidgetEditorDocumentView
    {
        public WidgetEditorDocumentView()
        {
            InitializeComponent();
        }
    }
}
