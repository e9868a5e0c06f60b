/*
 * Builds the record for removing an event block from a tag. It parses the same DTO as blocking.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Tm;

public class TmTagUnblockEventsHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.TmTagUnblockEvents;
    protected override TmUserActionCategory Category => TmUserActionCategory.Tag;
    protected override string StateString => "Снятие блокировки";
    
    protected override void FinalizeResult(byte[] payload)
    {
        var obj = Deserialize<MqttTmTagBlockEvents>(payload);
        Result.Tma = obj.TagFullTma;
        // Only TagFullTma and TagName are read, so the end time and comment in the payload are
        // ignored.
        Result.Text = "Снята блокировка тревог и событий для \"" + obj.TagName + "\"";
    }
}
