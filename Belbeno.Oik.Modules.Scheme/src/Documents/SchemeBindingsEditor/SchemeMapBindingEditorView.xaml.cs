/*
 * Each time the view renders, keyboard focus moves to the Name text box and the caret goes after
 * its last character.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using System.Windows.Media;

public partial class SchemeMapBindingEditorView
{
    public SchemeMapBindingEditorView()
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
