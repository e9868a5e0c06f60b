/*
 * Logs a document created during conversion: the payload is read as a document record, and its id
 * and type fill the extra fields. The text puts the ownership wording from DocumentUtil before the
 * quoted document name.
 */
using Belbeno.Oik.Logger.Util;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentCreateFromModusConvertHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_CreateFromModusConvert;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Добавление";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Добавлен новый {DocumentUtil.GetOwnershipDescription(p.Ownership)} документ \"{p.Name}\" при конвертации";
    }
}
