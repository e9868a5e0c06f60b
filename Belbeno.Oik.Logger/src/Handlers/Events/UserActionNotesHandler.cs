/*
 * Logs setting or clearing the notes on a user action. It follows the same rules as the
 * event-notes handler, but it is keyed by p.Id and shows the event time only to the second.
 */
using System.Text;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Events;

public class UserActionNotesHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Events_UserActionNotes;

    protected override TmUserActionCategory Category => TmUserActionCategory.EventsNotes;

    protected override string StateString => "Заметки";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttUserActionNotesDto>(payload);

        Result.ExtraId = p.Id;
        // Removal needs all three of Comment, Time and TagId to be empty. A set TagId with an
        // empty TagName still takes the set branch but adds no tag part.
        if (string.IsNullOrEmpty(p.Comment) && !p.Time.HasValue && !p.TagId.HasValue) {
            Result.Text = $"Удалены заметки пользовательского действия от {p.EventTime:dd.MM.yyyy HH:mm:ss}";
            return;
        }

        var sb = new StringBuilder($"Установлены заметки пользовательского действия от {p.EventTime:dd.MM.yyyy HH:mm:ss}");
        if (!string.IsNullOrEmpty(p.Comment)) {
            sb.Append($", комментарий: \"{p.Comment}\"");
        }
        if (p.Time.HasValue) {
            // The note time is shown only to the minute, so its seconds are dropped from the text.
            sb.Append($", время события: \"{p.Time:dd.MM.yyyy HH:mm}\"");
        }
        if (!string.IsNullOrEmpty(p.TagName)) {
            sb.Append($", тег: \"{p.TagName}\"");
        }

        Result.Text = sb.ToString();
    }
}
