/*
 * Logs a change to a user's event monitoring settings with a fixed text. The payload is ignored
 * and the state is left empty.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Settings;

public class UserEventMonitoringEditHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.UserEventMonitoringEdit;
    protected override TmUserActionCategory Category => TmUserActionCategory.Settings;
    protected override string StateString => "";

    protected override void FinalizeResult(byte[] payload)
    {
        Result.Text = "Изменены пользовательские настройки мониторинга событий";
    }
}
