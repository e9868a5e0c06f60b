/*
 * Logs a change of binding type. The payload is read as MqttBindingWithNewTypeDto, which carries
 * both the old and the new type codes, and both are described in the text.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик изменения типа привязки.
/// </summary>
public class BindingChangeTypeHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingChangeType;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Изменение";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingWithNewTypeDto>(payload);
        Result.ExtraId = data.EquipmentId;
        // ExtraInt takes the new type, not the old one as the other binding handlers do, so the
        // entry is filed under the type the binding has after the change. The old type survives
        // only in the text.
        Result.ExtraInt = data.NewBindingType;
        Result.Text = $"Изменен тип привязки с \"{BindingUtil.GetBindingTypeDescription(data.BindingType)}\" на \"{BindingUtil.GetBindingTypeDescription(data.NewBindingType)}\"";
    }
}
