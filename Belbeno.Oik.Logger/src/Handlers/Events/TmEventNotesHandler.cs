/*
 * Logs setting or clearing the notes on an event. An empty comment, time and tag together mean the
 * notes were removed; otherwise the header is followed by each filled field in turn.
 */
using System.Text;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Events;

public class TmEventNotesHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Events_TmEventNotes;

    protected override TmUserActionCategory Category => TmUserActionCategory.EventsNotes;

    protected override string StateString => "Заметки";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttTmEventNotesDto>(payload);

        // Elix is turned into a Guid through its byte array, and the Guid constructor accepts only
        // 16 bytes.
        Result.ExtraId = new Guid(p.Elix.ToByteArray());
        // The removal test checks TagId, but the text below uses TagName. A payload with an empty
        // Comment, a null Time, TagId 5 and an empty TagName is therefore logged as set notes with
        // only the header. If EventTime is null, the date is left blank.
        if (string.IsNullOrEmpty(p.Comment) && !p.Time.HasValue && !p.TagId.HasValue) {
            Result.Text = $"Удалены заметки события от {p.EventTime?.ToString("dd.MM.yyyy HH:mm:ss.fff")}";
            return;
        }

        var sb = new StringBuilder($"Установлены заметки события от {p.EventTime:dd.MM.yyyy HH:mm:ss.fff}");
        if (!string.IsNullOrEmpty(p.Comment)) {
            sb.Append($", комментарий: \"{p.Comment}\"");
        }
        if (p.Time.HasValue) {
            sb.Append($", время события: \"{p.Time:dd.MM.yyyy HH:mm}\"");
        }
        if (!string.IsNullOrEmpty(p.TagName)) {
            sb.Append($", тег: \"{p.TagName}\"");
        }

        Result.Text = sb.ToString();
    }
}
