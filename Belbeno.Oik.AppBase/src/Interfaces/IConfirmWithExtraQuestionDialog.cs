/*
 * Confirmation dialog with content, an extra question whose answer goes into ExtraQuestionValue,
 * and settable button texts.
 */
namespace AppBaseNs.Interfaces
{
    public interface IConfirmWithExtraQuestionDialog : IDialogDocument
    {
        string Content { get; set; }

        string ExtraQuestion { get; set; }

        string OkButtonContent { get; set; }

        string CancelButtonContent { get; set; }

        bool ExtraQuestionValue { get; set; }
    }
}
