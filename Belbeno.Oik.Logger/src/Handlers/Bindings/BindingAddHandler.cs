/*
 * Logs the addition of one binding. The payload is read as MqttBindingDto, the equipment id and
 * binding type go into ExtraId and ExtraInt, and the text gives the type's description followed by
 * the display name.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик добавления привязки.
/// </summary>
public class BindingAddHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingInsert;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Добавление";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingDto>(payload);
        Result.ExtraId = data.EquipmentId;
        // The numeric type code is stored next to the text, which holds only its readable
        // description from BindingUtil.
        Result.ExtraInt = data.BindingType;
        Result.Text = $"Добавлена привязка \"{BindingUtil.GetBindingTypeDescription(data.BindingType)}\" {data.NameToDisplay}";
    }
}
