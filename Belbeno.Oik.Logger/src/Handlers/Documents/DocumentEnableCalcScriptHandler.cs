/*
 * Logs that a document's recalculation script was enabled. It mirrors the disable handler except
 * for the topic and the wording: id and type fill the extra fields, and the text quotes the name.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentEnableCalcScriptHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_EnableCalcScript;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Разрешено выполнение скрипта дорасчета документа \"{p.Name}\"";
    }
}
