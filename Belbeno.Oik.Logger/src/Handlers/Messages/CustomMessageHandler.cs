/*
 * Logs a custom message as given: the message text and importance come straight from the payload,
 * no extra id is set, and the state label is empty.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Messages;

public class CustomMessageHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Messages_NewCustom;

    protected override TmUserActionCategory Category => TmUserActionCategory.Messages;

    protected override string StateString => "";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttCustomMessageDto>(payload);
        Result.Importance = p.Importance;
        Result.Text = p.Message;
    }
}
