using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.AbnormalDocument
{
    /// <summary>
    /// Interaction logic for AbnormalDocumentView.xaml
    /// </summary>
    public partial class AbnormalDocumentView : UserControl
    {
        /// <summary>
        /// The Update button and AbnormalStatuses grid bind explicitly in XAML to the matching view
        /// model members.
        /// </summary>
        public AbnormalDocumentView()
        {
            InitializeComponent();
        }
    }
}
