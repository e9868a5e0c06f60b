/*
 * Builds the record for blocking alarms and events on a tag. It stores the tag's full address in
 * Tma and states when the block ends.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Tm;

public class TmTagBlockEventsHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.TmTagBlockEvents;
    protected override TmUserActionCategory Category => TmUserActionCategory.Tag;
    protected override string StateString => "Блокировка";
    
    protected override void FinalizeResult(byte[] payload)
    {
        var obj = Deserialize<MqttTmTagBlockEvents>(payload);
        Result.Tma = obj.TagFullTma;
        // The end time is formatted as day.month.year hours:minutes. The reason clause is added
        // only for a non-empty Comment.
        var formattedDate = obj.EndBlockTime.ToString("dd.MM.yyyy HH:mm");
        var formattedComment = !string.IsNullOrEmpty(obj.Comment) ? " по причине \"" + obj.Comment + "\"" : "";
        Result.Text = $"Заблокированы тревоги и события для \"{obj.TagName}\" до {formattedDate}{formattedComment}";
    }
}
