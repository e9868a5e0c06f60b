/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    /// <summary>
    /// Interaction logic for MapV2PlacemarkEditorDocumentView.xaml
    /// </summary>
    public partial class MapV2PlacemarkEditorDocumentView : UserControl
    {
        public MapV2PlacemarkEditorDocumentView()
        {
            // Named elements from the XAML stay null until this call.
            InitializeComponent();
        }
    }
}
