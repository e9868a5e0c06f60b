/*
 * View contract through which the editor asks for its canvas to be redrawn.
 */
namespace AppBaseNs.Interfaces
{
    public interface ITmAnalogTechParametersEditorView
    {
        void InvalidateCanvas();
    }
}
