/*
 * Logs the removal of a placard: the equipment id and placard type id fill the extra fields, and
 * the text names the type, when it was set and, when present, the equipment.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

public class PlacardRemoveHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Placard_Remove;

    protected override TmUserActionCategory Category => TmUserActionCategory.Placards;

    protected override string StateString => "Снятие";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttPlacardRemovedDto>(payload);
        Result.ExtraId = p.EquipmentId;
        Result.ExtraInt = p.TypeId;
        // CreatedTime has no format string, so it prints in the current culture's default form.
        Result.Text = $"Снят \"{p.TypeName}\", установленный {p.CreatedTime}";
        
        if(!string.IsNullOrEmpty(p.EquipmentName)) {
            Result.Text += $" на \"{p.EquipmentName}\"";
        }
    }
}
