/*
 * Builds the record for a tag value entered by hand for a past moment. Tma holds the tag's
 * address.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Tm;

public class TmTagSetBackdateHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.TmTagSetBackdate;
    protected override TmUserActionCategory Category => TmUserActionCategory.Tag;
    protected override string StateString => "Ручн. с датой";
    
    protected override void FinalizeResult(byte[] payload)
    {
        var obj = Deserialize<MqttTmTagSetBackdate>(payload);
        Result.Tma = obj.TagFullTma;
        // This is the time the value applies to, not the time of the action, which TryHandle
        // already stored.
        var formattedDate = obj.Time.ToString("dd.MM.yyyy HH:mm");
        Result.Text = $"Установлено значение \"{obj.ValueToDisplay}\" для \"{obj.TagName}\" в момент времени {formattedDate}";
    }
}
