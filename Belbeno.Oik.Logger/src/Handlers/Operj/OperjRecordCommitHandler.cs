/*
 * Logs that a journal record was committed: the record id goes to ExtraId, and the text names the
 * record's creation time, to the second, and its operator.
 */
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Logger.Handlers.Operj;

public class OperjRecordCommitHandler : Handler
{
    public override MqttKnownTopic Action => MqttKnownTopic.OperJournal_Commit;

    protected override TmUserActionCategory Category => TmUserActionCategory.OperativeJournal;

    protected override string StateString => "Фиксация";

    protected override void FinalizeResult(byte[] payload)
    {
        var p = Deserialize<MqttOperjRecordDto>(payload);
        Result.ExtraId = p.Id;
        Result.Text = $"Зафиксирована запись оперативного журнала, созданная {p.CreatedTime:dd.MM.yyyy HH:mm:ss} оператором \"{p.Operator}\"";
    }
}
