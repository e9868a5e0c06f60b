/*
 * Logs the removal of a single binding. The ids are stored as in the add handler, and the display
 * name is appended only when it is present.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик удаления привязки.
/// </summary>
public class BindingRemoveHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingDelete;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Удаление";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingDto>(payload);
        Result.ExtraId = data.EquipmentId;
        Result.ExtraInt = data.BindingType;
        Result.Text = $"Удалена привязка \"{BindingUtil.GetBindingTypeDescription(data.BindingType)}\"";
        // With type description D and name N, the text becomes «Удалена привязка "D" "N"». A null
        // or empty name stops the text at «Удалена привязка "D"».
        if (!string.IsNullOrEmpty(data.NameToDisplay))
        {
            Result.Text += $" \"{data.NameToDisplay}\"";
        }
    }
}
