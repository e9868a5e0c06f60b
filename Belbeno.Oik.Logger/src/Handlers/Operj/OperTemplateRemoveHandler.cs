/*
 * Logs the removal of a journal template as a deletion entry. As in the add and edit handlers, the
 * template id goes to ExtraId and the name into the text.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Operj;

public class OperTemplateRemoveHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.OperTemplate_Remove;

    protected override TmUserActionCategory Category => TmUserActionCategory.OperativeJournal;

    protected override string StateString => "Удаление";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttOperTemplateDto>(payload);
        Result.ExtraId = p.Id;
        Result.Text = $"Удалён шаблон оперативного журнала \"{p.Name}\"";
    }
}
