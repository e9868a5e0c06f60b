/*
 * Confirmation dialog with a chainable SetOptions and an extra toggle result.
 */
namespace AppBaseNs.Interfaces
{
    public interface IConfirmDialog : IDialogDocument
    {
        bool ExtraToggleValue { get; }

        IConfirmDialog SetOptions(ConfirmDialogOptions options);
    }
}
