/*
 * Logs that a journal record was superseded by a replacement. The record id goes in ExtraId, and
 * the text gives the replaced record's creation time, to the second, and its operator.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Operj;

public class OperjRecordSupersedeHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.OperJournal_Supersede;

    protected override TmUserActionCategory Category => TmUserActionCategory.OperativeJournal;

    protected override string StateString => "Замена";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttOperjRecordDto>(payload);
        Result.ExtraId = p.Id;
        Result.Text = $"Заменена запись оперативного журнала, созданная {p.CreatedTime:dd.MM.yyyy HH:mm:ss} оператором \"{p.Operator}\"";
    }
}
