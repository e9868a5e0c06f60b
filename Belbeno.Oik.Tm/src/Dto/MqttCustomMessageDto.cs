namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Произвольное сообщение оператора; важность - целое число, как в журнале.
    /// </summary>
    public class MqttCustomMessageDto
    {
        public string Message { get; set; }
        public int Importance { get; set; }
    }
}
