/*
 * Logs a change to a user's client settings with a fixed text. The payload is never parsed, so any
 * content is accepted.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Settings;

public class UserClientSettingsEditHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.UserClientSettingsEdit;
    protected override TmUserActionCategory Category => TmUserActionCategory.Settings;
    protected override string StateString => "";

    protected override void FinalizeResult(byte[] payload)
    {
        Result.Text = "Изменены пользовательские настройки АРМ";
    }
}
