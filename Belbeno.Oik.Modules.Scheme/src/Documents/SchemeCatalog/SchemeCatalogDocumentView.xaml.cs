/*
 * Code-behind for the scheme catalog view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeCatalog
{
    public partial class SchemeCatalogDocumentView : UserControl
    {
        public SchemeCatalogDocumentView()
        {
            InitializeComponent();
        }


    }
}
