/*
 * Code-behind for a WPF user control: the constructor builds the visual tree defined in the
 * matching XAML, and the class holds no other logic.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptLog
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SchemeScriptLogDocumentView.xaml
    /// </summary>
    public partial class SchemeScriptLogDocumentView : UserControl
    {
        public SchemeScriptLogDocumentView()
        {
            InitializeComponent();
        }
    }
}
