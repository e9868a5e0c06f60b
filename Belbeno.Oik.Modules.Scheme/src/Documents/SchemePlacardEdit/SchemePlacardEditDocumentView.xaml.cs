/*
 * WPF code-behind for a user control that adds no behaviour beyond its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardEdit
{
    public partial class SchemePlacardEditDocumentView : UserControl
    {
        public SchemePlacardEditDocumentView()
        {
            // Builds the XAML-declared element tree when the control is constructed.
            InitializeComponent();
        }
    }
}
