namespace AppBaseNs.Ui.SideDocuments.WhatsNew
{
    public partial class WhatsNewDocumentView
    {
        /// <summary>
        /// Empty code-behind; the view is matched to WhatsNewDocumentViewModel by name and needs no
        /// setup here.
        /// </summary>
        public WhatsNewDocumentView()
        {
            InitializeComponent();
        }
    }
}
