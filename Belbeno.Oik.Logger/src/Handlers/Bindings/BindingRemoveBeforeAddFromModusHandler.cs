/*
 * Handles the deletion step that precedes an add from Модус. It reads the same DTO and stores the
 * same encoded scheme id as the add handler, with a text naming the scheme document.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик удаления привязок перед добавлением из Модус.
/// </summary>
public class BindingRemoveBeforeAddFromModusHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingFromModusDelete;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Удаление";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingFromModusDto>(payload);
        // The scheme id is encoded with GuidUtil.EncodeCimSubstation, the same call the Модус add
        // handler uses on the same field.
        Result.ExtraId = GuidUtil.EncodeCimSubstation(data.SchemeId);
        Result.Text = $"Удалены основные привязки сигналов, измерений, элементов модели и переходов схемы \"{data.DocName}\"";
    }
}
