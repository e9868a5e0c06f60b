/*
 * Code-behind for the geocode query view. Each time the control renders, it schedules focus into
 * the query text box with the caret placed after the last character.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2Geocode
{
    /// <summary>
    /// Interaction logic for MapV2GeocodeDocumentView.xaml
    /// </summary>
    public partial class MapV2GeocodeDocumentView : UserControl
    {
        public MapV2GeocodeDocumentView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            FocusOnQueryText();
        }

        public async void FocusOnQueryText()
        {
            // Because the method is async void, it returns to OnRender at this await. The focusing
            // below runs about 50 ms later, outside the render pass.
            await Task.Delay(50);

            QueryText.Focus();
            QueryText.CaretIndex = QueryText.Text.Length;
        }
    }
}
