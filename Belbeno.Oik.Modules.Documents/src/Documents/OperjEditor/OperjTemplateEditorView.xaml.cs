/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor
{
    public partial class OperjTemplateEditorView : UserControl
    {
        public OperjTemplateEditorView()
        {
            InitializeComponent();
        }
    }
}
