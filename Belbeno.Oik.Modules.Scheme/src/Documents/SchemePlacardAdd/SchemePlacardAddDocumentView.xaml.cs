/*
 * WPF code-behind for a user control; all of its layout comes from the XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardAdd
{
    public partial class SchemePlacardAddDocumentView : UserControl
    {
        public SchemePlacardAddDocumentView()
        {
            // Loads and builds the elements declared in the control's XAML.
            InitializeComponent();
        }
    }
}
