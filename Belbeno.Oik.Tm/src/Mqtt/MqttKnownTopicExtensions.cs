namespace Belbeno.Oik.Tm.Interfaces
{
    public static class MqttKnownTopicExtensions
    {
        /// <summary>
        /// Имя темы на сервере. Строится из числового значения, поэтому все синонимы одной темы
        /// дают одно имя.
        /// </summary>
        public static string GetTopicName(this MqttKnownTopic topic) => "oik/known/" + (int)topic;
    }
}
