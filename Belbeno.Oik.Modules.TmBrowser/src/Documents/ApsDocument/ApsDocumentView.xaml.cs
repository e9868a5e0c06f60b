using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.ApsDocument
{
    /// <summary>
    /// Interaction logic for ApsDocumentView.xaml
    /// </summary>
    public partial class ApsDocumentView : UserControl
    {
        /// <summary>
        /// Controls named Update and PresentAps/UnackedAps are bound explicitly in XAML to the view model
        /// members.
        /// </summary>
        public ApsDocumentView()
        {
            InitializeComponent();
        }
    }
}
