/*
 * Logs a change of document ownership. The payload holds only the new ownership, so the text
 * states what the document now is, worded by DocumentUtil.GetOwnershipDescription, with the id and
 * type in the extra fields.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentUpdateOwnershipHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_UpdateOwnership;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Документ \"{p.Name}\" теперь {DocumentUtil.GetOwnershipDescription(p.Ownership)}";
    }
}
