namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Event bus message for the set password dialog; the sender reads Value and IsConfirmed back
    /// after the dialog closes.
    /// </summary>
    public class SetPasswordDialogModel: EventBusMessage
    {
        /// <summary>
        /// Username defaults to empty when the dialog is not tied to a named user.
        /// </summary>
        public SetPasswordDialogModel(string content, string username = "", string okButtonContent = "OK")
        {
            Content = content;
            Username = username;
            OkButtonContent = okButtonContent;
        }

        /// <summary>
        /// Текст сообщения диалогового окна.
        /// </summary>
        public string Content { get; }

        /// <summary>
        /// Имя пользователя, для которого меняется пароль на диалоге.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Текст кнопки подтверждения ввода.
        /// </summary>
        public string OkButtonContent { get; }

        /// <summary>
        /// Введенное пользователем значение.
        /// </summary>
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Результат работы диалогового окна.
        /// </summary>
        public bool IsConfirmed { get; set; }
    }
}
