namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Сообщает, что на следующем обновлении необходимо изменить заголовок страницы.
    /// </summary>
    public class SetTitleEvent : EventBusMessage
    {
        /// <summary>
        /// Title is the page title to apply on the next update.
        /// </summary>
        public SetTitleEvent(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
    }
}
