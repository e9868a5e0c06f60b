/*
 * Logs a document rename. The payload carries both names, so the text shows the old name from Name
 * and the new one from NewName, while the id and type fill the extra fields.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentRenameHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_Rename;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentWithNewNameDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Документ \"{p.Name}\" переименован, новое наименование - \"{p.NewName}\"";
    }
}
