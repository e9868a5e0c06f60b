/*
 * Save-or-discard confirmation with editable button captions; IsSaveSelected reports which choice
 * was made.
 */
namespace AppBaseNs.Interfaces
{
    public interface IConfirmSaveDialog : IDialogDocument
    {
        string SaveButtonContent { get; set; }
        string DiscardButtonContent { get; set; }

        bool IsSaveSelected { get; }

        IConfirmSaveDialog SetOptions(ConfirmSaveDialogOptions options);
    }
}
