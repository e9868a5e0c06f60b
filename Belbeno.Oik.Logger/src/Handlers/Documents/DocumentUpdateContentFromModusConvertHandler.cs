/*
 * Logs a repeat conversion of a document's content. The text wording is fixed to say scheme
 * whatever DocType holds, while the actual type still goes into ExtraInt and the id into ExtraId.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentUpdateContentFromModusConvertHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_UpdateContentFromModusConvert;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Изменение";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttDocumentDto>(payload);
        Result.ExtraId = p.Id;
        Result.ExtraInt = p.DocType;
        Result.Text = $"Повторная конвертация схемы \"{p.Name}\"";
    }
}
