/*
 * Logs an update of a document's recalculation script. It is filed as a change, with the document
 * id and type in the extra fields and the quoted document name in the text.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentUpdateCalcScriptHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_UpdateCalcScript;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Обновлен скрипт дорасчета документа \"{p.Name}\"";
    }
}
