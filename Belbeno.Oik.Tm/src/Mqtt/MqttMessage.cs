namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Сообщение MQTT, полученное через соединение с сервером ТМ.
    /// </summary>
    public class MqttMessage
    {
        /// <summary>Идентификатор подписки: значение MqttKnownTopic, с которым подписались.</summary>
        public uint SubscriptionId { get; set; }

        /// <summary>Идентификатор пользователя сервера, опубликовавшего сообщение.</summary>
        public uint UserId { get; set; }

        /// <summary>Тема для ответа на запрос (RPC); пустая, если ответа не ждут.</summary>
        public string ResponseTopic { get; set; } = string.Empty;

        public byte[] Payload { get; set; } = [];
    }
}
