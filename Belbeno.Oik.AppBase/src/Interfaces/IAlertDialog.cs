/*
 * Alert dialog whose SetOptions returns IAlertDialog, so calls can be chained.
 */
namespace AppBaseNs.Interfaces
{
    public interface IAlertDialog : IDialogDocument
    {
        IAlertDialog SetOptions(AlertDialogOptions options);
    }
}
