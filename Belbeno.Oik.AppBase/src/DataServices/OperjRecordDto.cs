/*
 * A record with optional template, equipment and substation links, a status, and created, event
 * and completed times. The nullable fields may be absent.
 */
using Belbeno.Oik.Utils;
using System;

namespace AppBaseNs.DataServices
{
    public class OperjRecordDto
    {
        public Guid Id { get; set; }
        public Guid? TemplateId { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? EventTime { get; set; }
        public DateTime? CompletedTime { get; set; }
        public Guid? EquipmentId { get; set; }
        public Guid? SubstationId { get; set; }
        public OperjRecordStatus Status { get; set; }
        public Guid? SupersededById { get; set; }
        /// <summary>
        /// The string fields start empty rather than null. ParametersValues starts as the text {},
        /// so it holds an empty JSON object before any values are set.
        /// </summary>
        public string Operator { get; set; } = string.Empty;
        public string FinalText { get; set;} = string.Empty; 
        public string ParametersValues { get; set; } = "{}";
        public string Time { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
    }
}
