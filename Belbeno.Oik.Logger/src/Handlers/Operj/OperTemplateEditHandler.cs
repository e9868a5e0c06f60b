/*
 * Logs an edit of a journal template. It is filed as a change, with the template id in ExtraId and
 * the quoted template name in the text; ExtraInt is not set here.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Operj;

public class OperTemplateEditHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.OperTemplate_Edit;

    protected override TmUserActionCategory Category => TmUserActionCategory.OperativeJournal;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttOperTemplateDto>(payload);
        Result.ExtraId = p.Id;
        Result.Text = $"Изменён шаблон оперативного журнала \"{p.Name}\"";
    }
}
