/*
 * Value-type bag of dialog texts: title, content, both button captions and an extra question.
 */
namespace AppBaseNs.Interfaces
{
    public struct ConfirmWithExtraQuestionDialogOptions
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string  OkButtonContent { get; set; }
        public string  CancelButtonContent { get; set; }
        public string  ExtraQuestion { get; set; }
    }
}
