/*
 * Logs that a document's recalculation script was disabled. It is filed as a change, with the
 * document id and type in the extra fields and the quoted name in the text.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentDisableCalcScriptHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_DisableCalcScript;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Запрещено выполнение скрипта дорасчета документа \"{p.Name}\"";
    }
}
