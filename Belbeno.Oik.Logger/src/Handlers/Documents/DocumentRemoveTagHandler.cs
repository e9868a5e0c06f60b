/*
 * Logs the removal of a tag from a document: the payload is read as a document-with-tag record,
 * the document id and type fill the extra fields, and the text quotes both the tag and the name.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentRemoveTagHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_RemoveTag;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentWithTagDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Удален тег \"{p.Tag}\" с документа \"{p.Name}\"";
    }
}
