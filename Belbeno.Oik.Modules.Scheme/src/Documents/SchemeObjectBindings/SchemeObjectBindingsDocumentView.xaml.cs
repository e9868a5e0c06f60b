/*
 * WPF user control whose constructor only loads its markup-defined content; it holds no other
 * logic.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeObjectBindings
{
    public partial class SchemeObjectBindingsDocumentView : UserControl
    {
        public SchemeObjectBindingsDocumentView()
        {
            InitializeComponent();
        }
    }
}
