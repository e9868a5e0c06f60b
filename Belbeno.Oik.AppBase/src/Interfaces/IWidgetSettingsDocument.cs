/*
 * Settings document that is bound to a widget and a role through SetTarget, and exposes that
 * widget.
 */
namespace AppBaseNs.Interfaces
{
    public interface IWidgetSettingsDocument : IDocument
    {
        void SetTarget(IWidget widget, DocumentRole role);

        IWidget TargetWidget { get; }
    }
}
