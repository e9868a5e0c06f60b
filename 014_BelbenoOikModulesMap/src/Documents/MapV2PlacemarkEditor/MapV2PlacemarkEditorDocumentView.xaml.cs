using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    /// <summary>
    /// Interaction logic for MapV2PlacemarkEditorDocumentView.xaml
    /// </summary>
    public partial class MapV2PlacemarkEditorDocumentView : UserControl
    {
        /// <summary>
        /// InitializeComponent is not called here, so no XAML content is loaded into this control.
        /// </summary>
        public MapV2PlacemarkEditorDocumentView()
        {
        }
    }
}
