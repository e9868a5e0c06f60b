/*
 * Logs a change of a binding's address. The payload is read as MqttBindingWithNewTmAddrDto, and
 * ExtraId and ExtraInt take the equipment id and binding type, as in the add handler.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик изменения адреса привязки.
/// </summary>
public class BindingChangeTmAddrHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingChangeAddress;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Изменение";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingWithNewTmAddrDto>(payload);
        Result.ExtraId = data.EquipmentId;
        Result.ExtraInt = data.BindingType;
        // NameToDisplay stands as the old value and NewTmAddrString as the new one. For names A
        // and B the text ends «с "A" на "B"».
        Result.Text = $"Изменен адрес привязки \"{BindingUtil.GetBindingTypeDescription(data.BindingType)}\" с \"{data.NameToDisplay}\" на \"{data.NewTmAddrString}\"";
    }
}
