/*
 * Logs an edit of a binding. The payload is read as MqttBindingWithChangesDto, and the equipment
 * id and binding type go into ExtraId and ExtraInt.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик изменения привязки.
/// </summary>
public class BindingEditHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingChange;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Изменение";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingWithChangesDto>(payload);
        Result.ExtraId = data.EquipmentId;
        Result.ExtraInt = data.BindingType;
        // Changes follows the closing quote with no separator, so any spacing or punctuation must
        // come from the Changes string itself. An empty Changes leaves just the quoted name.
        Result.Text = $"Изменена привязка \"{data.NameToDisplay}\"{data.Changes}";
    }
}
