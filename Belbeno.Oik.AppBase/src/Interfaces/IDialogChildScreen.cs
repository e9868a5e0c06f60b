/*
 * Screen hosted in a dialog, notified before and after showing and at the start of OK, and checked
 * for errors.
 */
namespace AppBaseNs.Interfaces
{
    public interface IDialogChildScreen
    {
        void OnShowBefore();
        void OnShowAfter(bool dialogResult);
        void OnOkBegin();
        bool HasErrors();

        void Activate();
        void Deactivate(bool close);

        bool TryInitializeFocus();
    }
}
