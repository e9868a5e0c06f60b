namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Event bus message for a multiline input dialog; Value holds the initial text and, after
    /// confirmation, the edited text.
    /// </summary>
    public class MultilinePromptDialogModel : EventBusMessage
    {
        /// <summary>
        /// The default button text is "OK" unless the caller gives another.
        /// </summary>
        public MultilinePromptDialogModel(string title, string value, string okButtonContent = "OK")
        {
            Title = title;
            Value = value;
            OkButtonContent = okButtonContent;
        }

        /// <summary>
        /// Заголовок диалогового окна.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Содержимое, отображаемое в поле ввода диалога.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Текст кнопки подтверждения ввода.
        /// </summary>
        public string OkButtonContent { get; }

        /// <summary>
        /// Результат работы диалогового окна.
        /// </summary>
        public bool IsConfirmed { get; set; }
    }
}
