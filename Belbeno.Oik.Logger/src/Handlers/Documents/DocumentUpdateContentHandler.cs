/*
 * Logs that a document's content was updated: the payload is read as a document record, the id and
 * type fill the extra fields, and the text quotes the name without any detail of the content.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentUpdateContentHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_UpdateContent;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Обновлено содержимое документа \"{p.Name}\"";
    }
}
