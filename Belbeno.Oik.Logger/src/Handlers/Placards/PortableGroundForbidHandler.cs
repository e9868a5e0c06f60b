/*
 * Logs that placing ПЗ on equipment was forbidden. Only the equipment id is stored, and the
 * equipment name is appended to the text only when the payload has a non-empty one.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

public class PortableGroundForbidHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.PortableGround_Forbid;

    protected override TmUserActionCategory Category => TmUserActionCategory.Placards;

    protected override string StateString => "Запрет";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttPermittedPortableGroundDto>(payload);
        Result.ExtraId = p.EquipmentId;
        Result.Text = "Запрещена установка ПЗ";

        if (!string.IsNullOrEmpty(p.EquipmentName)) {
            Result.Text += $" на \"{p.EquipmentName}\"";
        }
    }
}
