/*
 * WPF user control with no behavior beyond the constructor building its markup-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeObjectBindingsEditor
{
    
    public partial class SchemeObjectBindingsEditorDocumentView : UserControl
    {
        public SchemeObjectBindingsEditorDocumentView()
        {
            InitializeComponent();
        }
    }
}
