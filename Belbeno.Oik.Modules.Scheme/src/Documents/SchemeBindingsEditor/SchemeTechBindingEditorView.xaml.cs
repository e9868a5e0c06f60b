/*
 * Focuses the Name box with the caret at its end on each render, and ties a suggestions drop-down
 * button to its menu: opening the button opens the menu, and closing the menu closes the button.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Caliburn.Micro;

using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

public partial class SchemeTechBindingEditorView
{
    public SchemeTechBindingEditorView()
    {
        InitializeComponent();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        Name.Focus();
        Name.CaretIndex = Name.Text.Length;
    }

    private void NameSuggestionsButton_OnDropDownOpened(object sender, RoutedEventArgs e)
    {
        // The change is queued on the UI thread, so it runs after this event handler returns.
        Execute.BeginOnUIThread(() => { NameSuggestionsMenu.IsOpen = true; });
    }

    private void NameSuggestionsMenu_OnClosed(object sender, RoutedEventArgs e)
    {
        Execute.BeginOnUIThread(() => { NameSuggestionsButton.IsOpen = false; });
    }
}
