/*
 * Code-behind for the search view. After every render pass, it waits 50 ms, then focuses the
 * SearchText box and moves the caret to the end of its text.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimSchemeSearch
{
    public partial class CimSchemeSearchDocumentView : UserControl
    {
        public CimSchemeSearchDocumentView()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            FocusOnSearchText();
        }

        public async void FocusOnSearchText()
        {
            await Task.Delay(50);
            SearchText.Focus();
            // Setting the caret to Text.Length puts it after the last character, e.g. index 5 for
            // "abcde".
            SearchText.CaretIndex = SearchText.Text.Length;
        }
    }
}
