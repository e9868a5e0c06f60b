namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Тип сообщения в очереди событий, которое возникает, когда пользователь выбирает, или в настройках происходят
    /// другие изменения, необходимо обновлять таблицу серверов.
    /// </summary>
    public class TmServersChanged : EventBusMessage
    {

    }
}
