/*
 * Code-behind for the process dialog view. On every render it focuses the Name text box and puts
 * the caret after its text.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    /// <summary>
    /// Interaction logic for MapV2PlacemarkEditorProcessView.xaml
    /// </summary>
    public partial class MapV2PlacemarkEditorProcessView : UserControl
    {
        public MapV2PlacemarkEditorProcessView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Name.Focus();
            Name.CaretIndex = Name.Text.Length;
        }
    }
}
