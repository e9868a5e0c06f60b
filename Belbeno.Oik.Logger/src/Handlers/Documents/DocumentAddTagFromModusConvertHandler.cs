/*
 * Turns a tag-added-during-conversion message into a log entry: the payload is read as a
 * document-with-tag record, its id and document type go to the extra fields, and the text names
 * both the tag and the document.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentAddTagFromModusConvertHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_AddTagFromModusConvert;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentWithTagDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Добавлен тег \"{p.Tag}\" к документу \"{p.Name}\" по имени каталога при конвертации";
    }
}
