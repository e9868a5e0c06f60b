/*
 * Logs the removal of all schemes before conversion as a deletion entry that carries no
 * per-document data.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Documents;

public class DocumentDeleteAllSchemesBeforeModusConvertHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.Document_DeleteAllSchemesBeforeModusConvert;

    protected override TmUserActionCategory Category => TmUserActionCategory.Projects;

    protected override string StateString => "Удаление";

    protected override void FinalizeResult(byte[] payload)
    {
        // The payload is not read here, so ExtraId is not set by this handler and ExtraInt is
        // fixed to the scheme document type.
        Result.ExtraInt = (int) DocumentType.Scheme;
        Result.Text = $"Удалены все схемы перед конвертацией из старого клиента";
    }
}
