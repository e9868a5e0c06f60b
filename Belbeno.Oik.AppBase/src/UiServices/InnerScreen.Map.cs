using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// The dialog steps of an inner screen registered by an editor (EditorBase.RegisterChildScreen):
    /// before showing, after closing, and the OK check, which by default goes to the screen's view.
    /// </summary>
    public abstract partial class InnerScreen
    {
        protected internal virtual void OnShowBefore() { }

        protected internal virtual void OnShowAfter(bool dialogResult) { }

        public virtual void OnOkBegin() => (View as IDialogSupport)?.OnOkBegin();

        public virtual bool HasErrors() => (View as IDialogSupport)?.HasErrors() == true;
    }
}
