/*
 * Records a binding entry for bindings added from Модус. FinalizeResult reads the payload as
 * MqttBindingFromModusDto, keeps the encoded scheme id as ExtraId and names the scheme document in
 * the text.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Logger.Handlers.Bindings;

/// <summary>
/// Обработчик добавления привязок из Модус.
/// </summary>
public class BindingAddFromModusHandler : Handler
{
    /// <inheritdoc />
    public override MqttKnownTopic Action => MqttKnownTopic.BindingFromModusInsert;

    /// <inheritdoc />
    protected override TmUserActionCategory Category => TmUserActionCategory.Binding;

    /// <inheritdoc />
    protected override string StateString => "Добавление";

    /// <inheritdoc />
    protected override void FinalizeResult(byte[] payload)
    {
        var data = Deserialize<MqttBindingFromModusDto>(payload);
        // ExtraId holds the encoded form from GuidUtil.EncodeCimSubstation, not the raw SchemeId.
        // The deletion handler for Модус stores the same encoding of the same field.
        Result.ExtraId = GuidUtil.EncodeCimSubstation(data.SchemeId);
        Result.Text = $"Добавлены основные привязки сигналов, измерений, элементов модели и переходов схемы \"{data.DocName}\" из Модус";
    }
}
