/*
 * Builds the record for a placard being changed. The text names the type and its creation time,
 * and adds the equipment when it is named.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

public class PlacardEditHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.PlacardEdit;
    protected override TmUserActionCategory Category => TmUserActionCategory.Placard;
    protected override string StateString => "Изменение";
    
    protected override void FinalizeResult(byte[] payload)
    {
        var obj = Deserialize<MqttPlacardEditedDto>(payload);
        
        Result.ExtraId = obj.EquipmentId;
        Result.ExtraInt = obj.TypeId;
        // CreatedTime is written with its default formatting, so the result depends on the current
        // culture.
        Result.Text = $"Изменён \"{obj.TypeName}\", установленный {obj.CreatedTime}";
        if (!string.IsNullOrEmpty(obj.EquipmentName))
        {
            Result.Text += " на \"" + obj.EquipmentName + "\"";
        }

        // The new number and the new comment are each appended only when they differ from the old
        // value. An edit that changes neither yields just the first part of the text.
        if (obj.NewIndex != obj.Index)
        { 
            Result.Text += $", новый номер - \"{obj.NewIndex}\"";
        }

        if (obj.NewComment != obj.Comment)
        {
            Result.Text += ", новый комментарий - \"" + obj.NewComment + "\"";
        }
    }
}
