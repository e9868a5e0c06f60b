/*
 * View-side contract that lets callers request a canvas redraw through InvalidateCanvas.
 */
namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ITmAnalogTechParametersEditorView
    {
        void InvalidateCanvas();
    }
}
