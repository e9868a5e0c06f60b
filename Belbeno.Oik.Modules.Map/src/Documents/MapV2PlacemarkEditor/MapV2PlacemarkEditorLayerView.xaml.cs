/*
 * Code-behind for the layer-name dialog view. On every render it focuses the NewValue text box and
 * puts the caret after its text.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    /// <summary>
    /// Interaction logic for MapV2PlacemarkEditorLayerView.xaml
    /// </summary>
    public partial class MapV2PlacemarkEditorLayerView : UserControl
    {
        public MapV2PlacemarkEditorLayerView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            NewValue.Focus();
            NewValue.CaretIndex = NewValue.Text.Length;
        }
    }
}
