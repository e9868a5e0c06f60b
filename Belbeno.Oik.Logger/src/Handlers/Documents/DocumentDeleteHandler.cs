/*
 * Logs the deletion of a whole document: the payload is read as a document record, the id and
 * document type fill the extra fields, and the text quotes the document name.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentDeleteHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_Delete;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Удаление";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Документ \"{p.Name}\" удалён";
    }
}
