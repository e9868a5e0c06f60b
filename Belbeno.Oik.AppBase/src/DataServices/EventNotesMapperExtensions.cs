/*
 * Converts event notes and user-action notes between their entity form and their Mqtt form, field
 * for field in each direction. Each pair of methods mirrors the other. A field added to a note
 * type must therefore be added to both methods of its pair, or it is dropped when the note is
 * converted.
 */
using Belbeno.Oik.Tm.Dto;

namespace AppBaseNs.DataServices
{
    public static class EventNotesMapperExtensions
    {
        /// <summary>
        /// Copies six fields by plain assignment. If it is called on a null source, it throws
        /// NullReferenceException at the first read.
        /// </summary>
        public static MqttTmEventNotesDto MapToMqttDto(this TmEventNotesDto source)
        {
            var dto = new MqttTmEventNotesDto
            {
                Elix = source.Elix,
                EventTime = source.EventTime,
                Comment = source.Comment,
                Time = source.Time,
                TagId = source.TagId,
                TagName = source.TagName
            };

            return dto;
        }

        public static TmEventNotesDto MapToEntityDto(this MqttTmEventNotesDto source)
        {
            return new TmEventNotesDto
            {
                Elix = source.Elix,
                EventTime = source.EventTime,
                Comment = source.Comment,
                Time = source.Time,
                TagId = source.TagId,
                TagName = source.TagName
            };
        }

        /// <summary>
        /// Has the same shape as the event-note mapping, but carries Id where that one carries
        /// Elix.
        /// </summary>
        public static MqttUserActionNotesDto MapToMqttDto(this UserActionNotesDto source)
        {
            var dto = new MqttUserActionNotesDto
            {
                Id = source.Id,
                EventTime = source.EventTime,
                Comment = source.Comment,
                Time = source.Time,
                TagId = source.TagId,
                TagName = source.TagName
            };

            return dto;
        }

        public static UserActionNotesDto MapToEntityDto(this MqttUserActionNotesDto source)
        {
            return new UserActionNotesDto
            {
                Id = source.Id,
                EventTime = source.EventTime,
                Comment = source.Comment,
                Time = source.Time,
                TagId = source.TagId,
                TagName = source.TagName
            };
        }
    }
}
