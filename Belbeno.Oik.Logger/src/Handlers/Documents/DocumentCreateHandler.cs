/*
 * Logs the creation of a document. It has the same shape as the conversion variant but drops the
 * conversion suffix, and it places the ownership wording from DocumentUtil.GetOwnershipDescription
 * before the quoted name.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentCreateHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_Create;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Добавление";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Добавлен новый {DocumentUtil.GetOwnershipDescription(p.Ownership)} документ \"{p.Name}\"";
    }
}
