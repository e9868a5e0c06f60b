using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.AlarmsDocument
{
    /// <summary>
    /// Interaction logic for AlarmsDocumentView.xaml
    /// </summary>
    public partial class AlarmsDocumentView : UserControl
    {
        /// <summary>
        /// The Update button and PresentAlarms grid bind explicitly in XAML to the view model.
        /// </summary>
        public AlarmsDocumentView()
        {
            InitializeComponent();
        }
    }
}
