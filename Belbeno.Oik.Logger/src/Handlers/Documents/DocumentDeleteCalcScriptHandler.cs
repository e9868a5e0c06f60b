/*
 * Logs the deletion of a document's recalculation script. It is filed under the change label
 * rather than the deletion one, because the document itself remains, and its id and type go to the
 * extra fields.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentDeleteCalcScriptHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_DeleteCalcScript;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Удален скрипт дорасчета документа \"{p.Name}\"";
    }
}
