using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor
{
    /// <summary>
    /// Логика взаимодействия для SchemeBindingsEditorDocumentView.xaml
    /// </summary>
    public partial class SchemeBindingsEditorDocumentView : UserControl
    {
        /// <summary>
        /// The constructor does no work of its own; the XAML declares no content.
        /// </summary>
        public SchemeBindingsEditorDocumentView()
        {
            InitializeComponent();
        }
    }
}
