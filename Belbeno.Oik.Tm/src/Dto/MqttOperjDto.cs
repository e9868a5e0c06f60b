/*
 * Payloads for an Operj record and for a template. The record carries creation time, operator,
 * final text, an optional template id and an optional id of the record that supersedes it.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    public class MqttOperjRecordDto
    {
        public Guid Id { get; set; }
        public Guid? TemplateId { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Operator { get; set; }
        public string FinalText { get; set; }
        public Guid? SupersededById { get; set; }
    }

    public class MqttOperTemplateDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
