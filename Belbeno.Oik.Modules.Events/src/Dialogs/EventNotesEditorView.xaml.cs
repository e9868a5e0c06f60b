/*
 * Code-behind for the notes editor view. Each time WPF renders the control, it puts keyboard focus
 * into the Comment box.
 */
namespace Belbeno.Oik.Modules.Events.Dialogs;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public partial class EventNotesEditorView : UserControl
{
    public EventNotesEditorView()
    {
        InitializeComponent();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        Comment.Focus();
        // The caret goes after the existing text, so typing continues the note rather than landing
        // at its start.
        Comment.CaretIndex = Comment.Text.Length;
    }
}
