/*
 * Projects operational journal record and template DTOs into MQTT message DTOs by copying matching
 * properties. A record message keeps its template link, operator, creation time, final text and
 * superseding record id.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Dto;

namespace AppBaseNs.DataServices;

public static class OperjMapperExtensions
{
    public static MqttOperjRecordDto MapToMqttDto(this OperjRecordDto source)
    {
        return new MqttOperjRecordDto() {
            Id = source.Id,
            TemplateId = source.TemplateId,
            CreatedTime = source.CreatedTime,
            Operator = source.Operator,
            FinalText = source.FinalText,
            SupersededById = source.SupersededById
        };
    }

    public static MqttOperTemplateDto MapToMqttDto(this OperjTemplateDto source)
    {
        // Only the template's Id and Name go into the message.
        return new MqttOperTemplateDto() {
            Id = source.Id,
            Name = source.Name
        };
    }
}
