using System;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Заметки к событию ТМ, которое определяется своим Elix. Пустые Comment, Time и TagId
    /// означают, что заметки удалены.
    /// </summary>
    public class MqttTmEventNotesDto
    {
        public TmEventElix Elix { get; set; }
        public DateTime? EventTime { get; set; }
        public string Comment { get; set; }
        public DateTime? Time { get; set; }
        public Guid? TagId { get; set; }
        public string TagName { get; set; }
    }

    /// <summary>
    /// Заметки к действию пользователя. Пустые Comment, Time и TagId означают, что заметки удалены.
    /// </summary>
    public class MqttUserActionNotesDto
    {
        public Guid Id { get; set; }
        public DateTime? EventTime { get; set; }
        public string Comment { get; set; }
        public DateTime? Time { get; set; }
        public Guid? TagId { get; set; }
        public string TagName { get; set; }
    }
}
