/*
 * Logs the removal of every binding of one piece of equipment. Only EquipmentId is taken from the
 * MqttBindingDto payload.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик удаления всех привязок.
/// </summary>
public class BindingRemoveAllHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingDeleteAll;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Удаление";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingDto>(payload);
        Result.ExtraId = data.EquipmentId;
        // ExtraInt is not set and the text is fixed, because the entry names no single binding
        // type.
        Result.Text = "Удалены все привязки";
    }
}
