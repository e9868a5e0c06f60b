/*
 * Builds the record for a placard being set. The text names the placard type, and then the
 * equipment, number and comment, each only when it is present.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

public class PlacardAddHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.PlacardAdd;
    protected override TmUserActionCategory Category => TmUserActionCategory.Placard;
    protected override string StateString => "Установка";
    
    protected override void FinalizeResult(byte[] payload)
    {
        var obj = Deserialize<MqttPlacardAddedDto>(payload);
        
        Result.ExtraId = obj.EquipmentId;
        Result.ExtraInt = obj.TypeId;
        // For TypeName X, EquipmentName Y, Index 3 and no comment, the text is: Установлен "X" на
        // "Y", номер - "3".
        Result.Text = "Установлен \"" + obj.TypeName + "\"";
        if (!string.IsNullOrEmpty(obj.EquipmentName))
        {
            Result.Text += " на \"" + obj.EquipmentName + "\"";
        }

        if (obj.Index.HasValue)
        {
            // Index is nullable, so a present value of zero is still appended.
            Result.Text += $", номер - \"{obj.Index}\"";
        }

        if (!string.IsNullOrEmpty(obj.Comment))
        {
            Result.Text += ", комментарий - \"" + obj.Comment + "\"";
        }
    }
}
