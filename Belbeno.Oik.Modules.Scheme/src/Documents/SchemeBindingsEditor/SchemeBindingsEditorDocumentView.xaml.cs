/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor
{
    /// <summary>
    /// Логика взаимодействия для SchemeBindingsEditorDocumentView.xaml
    /// </summary>
    public partial class SchemeBindingsEditorDocumentView : UserControl
    {
        public SchemeBindingsEditorDocumentView()
        {
            // InitializeComponent creates the controls declared in the XAML, and without it the
            // view stays empty.
            InitializeComponent();
        }
    }
}
