/*
 * Logs that placing ПЗ on equipment was permitted, the counterpart of the forbid handler. The
 * equipment id goes to ExtraId, and a non-empty equipment name is appended to the text as the
 * target.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

public class PortableGroundPermitHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.PortableGround_Permit;

    protected override TmUserActionCategory Category => TmUserActionCategory.Placards;

    protected override string StateString => "Разрешение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttPermittedPortableGroundDto>(payload);
        Result.ExtraId = p.EquipmentId;
        Result.Text = "Разрешена установка ПЗ";

        if (!string.IsNullOrEmpty(p.EquipmentName)) {
            Result.Text += $" на \"{p.EquipmentName}\"";
        }
    }
}
