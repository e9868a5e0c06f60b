/*
 * Code-behind for the search panel. After each render it waits 50 ms, moves keyboard focus into
 * the search box and places the caret after the last character of any existing text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeSearch;

public partial class SchemeSearchDocumentView : UserControl
{
    public SchemeSearchDocumentView()
    {
        InitializeComponent();
    }

    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        FocusOnSearchText();
    }

    public async void FocusOnSearchText()
    {
        await Task.Delay(50);
        SearchText.Focus();
        SearchText.CaretIndex = SearchText.Text.Length;
    }
}
