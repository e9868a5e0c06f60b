/*
 * Turns a portable-ground permit response payload into a logged user action: fixed properties
 * supply topic, category and state, and FinalizeResult fills the result from the message.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Placards;

/// <summary>Обработка события ответа на заявку на установку ПЗ.</summary>
public class PortableGroundPermitHandle : Handler
{
    /// <inheritdoc cref="Handler.Action">
    public override MqttKnownTopic Action { get; } = MqttKnownTopic.PermitPortableGround;
    /// <inheritdoc cref="Handler.Category">
    protected override TmUserActionCategory Category { get; } = TmUserActionCategory.PermitPossession;
    /// <inheritdoc cref="Handler.StateString">
    protected override string? StateString { get; } = "Разрешение";
    /// <inheritdoc cref="Handler.FinalizeResult">
    protected override void FinalizeResult(byte[] payload)
    {
        var dto = Deserialize<MqttPermittedPortableGroundDto>(payload);
        // The permitted equipment's id goes into ExtraId.
        Result.ExtraId = dto.EquipmentId;
        Result.Text = "Разрешена установка ПЗ";
        // An empty or null name leaves the bare phrase; a name such as T-1 appends ' на "T-1"'.
        if (!string.IsNullOrEmpty(dto.EquipmentName))
            Result.Text += $" на \"{dto.EquipmentName}\"";
    }
}
