/*
 * Logs a change to the global client settings under the settings category. The payload is not read
 * and the state is empty.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Settings;

public class GlobalClientSettingsEditHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.GlobalClientSettingsEdit;
    protected override TmUserActionCategory Category => TmUserActionCategory.Settings;
    protected override string StateString => "";

    protected override void FinalizeResult(byte[] payload)
    {
        Result.Text = "Изменены глобальные настройки АРМ";
    }
}
