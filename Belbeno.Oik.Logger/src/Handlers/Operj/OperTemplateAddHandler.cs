/*
 * Logs adding a journal template: the payload is read as a template record, its id goes to ExtraId
 * and its name into the text, and no document type is set.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Operj;

public class OperTemplateAddHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.OperTemplate_Add;

    protected override TmUserActionCategory Category => TmUserActionCategory.OperativeJournal;

    protected override string StateString => "Добавление";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttOperTemplateDto>(payload);
        Result.ExtraId = p.Id;
        Result.Text = $"Добавлен шаблон оперативного журнала \"{p.Name}\"";
    }
}
