/*
 * Feeds OPC UA DataValues to OpcUaCliWorker.TreatValue for a single configured item. It then reads
 * the resulting TM point back from the TM server fixture's store. Each Write opens its own TM
 * connection and closes it afterwards. The tests check value conversion, unreliable flags for
 * uncertain, bad, unconvertible or missing values, and which timestamp a point keeps.
 */
using Xunit;
using Belbeno.Oik.OpcUaCli.Config;
using Belbeno.Oik.OpcUaCli.Worker;
using Belbeno.Oik.OpcUaClient;
using Opc.Ua;
using TmServer;

namespace Belbeno.Oik.Tests;

/// <summary>
/// How the task's worker turns an OPC UA value with its status and time into a TM status or analog (value,
/// reliability, time), written through the native layer into the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class OpcUaValueMappingTests(TmServerFixture server)
{
    /// <summary>
    /// These names stand for the parser's type codes so that the InlineData rows stay short.
    /// </summary>
    private const ushort Status = OpcUaCliConfig.TmTypeDigital;
    private const ushort Analog = OpcUaCliConfig.TmTypeAnalogFloat;
    private const ushort AnalogInteger = OpcUaCliConfig.TmTypeAnalogInteger;

    /// <summary>
    /// A new worker and connection are created on every call. The finally block disconnects them
    /// even when TreatValue throws. Statuses go to point 1:2:3, and both analog types share 1:2:4.
    /// </summary>
    private TmPoint Write(ushort tmType, DataValue value, bool spontaneous = false)
    {
        var worker = new OpcUaCliWorker(new Infrastructure()) { TmCid = server.Connect("", "", "OpcUaMappingTests") };
        var point = tmType == Status ? 3 : 4;
        var item = new OpcUaCfgItem
        {
            name = "/Objects/2:N", nodeId = NodeId.Parse("ns=2;s=N"), tma = (1u << 24) | (2u << 16) | (uint)point, tm_type = tmType,
        };
        try
        {
            // The first flag marks a spontaneous (reported) value and the second marks a polled
            // one. Exactly one of them is set.
            worker.TreatValue(spontaneous, !spontaneous, value, [item]);
        }
        finally
        {
            Belbeno.Oik.Tm.Helpers.Tms.Disconnect(worker.TmCid);
        }
        lock (server.Server.Store.Lock)
            return server.Server.Store.Find(tmType == Status ? "status" : "analog", 1, 2, point);
    }

    /// <summary>
    /// The string is cast to the requested built-in type. The source and server timestamps are both
    /// set to the current UTC time.
    /// </summary>
    private static DataValue Value(BuiltInType type, string value, uint status = StatusCodes.Good)
        => new(new Variant(TypeInfo.Cast(value, type)), status, DateTime.UtcNow, DateTime.UtcNow);

    private static bool Unreliable(TmPoint p) => (p.Flags & TmStore.FlagUnreliable) != 0;

    /// <summary>
    /// The rows trace the rules. A nonzero Int32 3 gives status 1. An uncertain status keeps its
    /// value but sets the flag. A bad status, or a type that cannot be converted (DateTime for a
    /// status, String for an analog), gives 0 and sets the flag. An integer analog truncates 7.9 to
    /// 7.
    /// </summary>
    [Theory]
    [InlineData(Status, BuiltInType.Boolean, "true", StatusCodes.Good, 1, false)]
    [InlineData(Status, BuiltInType.Boolean, "false", StatusCodes.Good, 0, false)]
    [InlineData(Status, BuiltInType.Int32, "3", StatusCodes.Good, 1, false)]
    [InlineData(Status, BuiltInType.Boolean, "true", StatusCodes.UncertainLastUsableValue, 1, true)]
    [InlineData(Status, BuiltInType.Boolean, "true", StatusCodes.BadNodeIdUnknown, 0, true)]
    [InlineData(Status, BuiltInType.DateTime, "2026-01-01", StatusCodes.Good, 0, true)]
    [InlineData(Analog, BuiltInType.Double, "12.5", StatusCodes.Good, 12.5, false)]
    [InlineData(Analog, BuiltInType.Int16, "-3", StatusCodes.Good, -3, false)]
    [InlineData(Analog, BuiltInType.Boolean, "true", StatusCodes.Good, 1, false)]
    [InlineData(Analog, BuiltInType.Float, "7.25", StatusCodes.UncertainSensorNotAccurate, 7.25, true)]
    [InlineData(Analog, BuiltInType.Double, "12.5", StatusCodes.Bad, 0, true)]
    [InlineData(Analog, BuiltInType.String, "5", StatusCodes.Good, 0, true)]
    [InlineData(AnalogInteger, BuiltInType.UInt16, "9", StatusCodes.Good, 9, false)]
    [InlineData(AnalogInteger, BuiltInType.Double, "7.9", StatusCodes.Good, 7, false)]
    [InlineData(AnalogInteger, BuiltInType.Int32, "11", StatusCodes.UncertainLastUsableValue, 11, true)]
    public void Value_AndQuality_GoToThePoint(ushort tmType, BuiltInType type, string value, uint status,
        double expected, bool unreliable)
    {
        // another value first, so that the written one is a change
        Write(tmType, Value(BuiltInType.Double, "1", StatusCodes.Bad));

        var point = Write(tmType, Value(type, value, status));

        Assert.Equal(expected, point.Value);
        Assert.Equal(unreliable, Unreliable(point));
    }

    [Fact]
    public void NoValue_MarksThePointUnreliable()
    {
        Write(Analog, Value(BuiltInType.Double, "4"));

        // A null DataValue carries no value and no status, and the point must be marked
        // unreliable.
        var point = Write(Analog, null);

        Assert.True(Unreliable(point));
    }

    [Fact]
    public void ReportedValue_KeepsItsSourceTime_PolledValueTakesTheServerTime()
    {
        var sourceTime = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc);
        var reported = new DataValue(new Variant(1.5), StatusCodes.Good, sourceTime, DateTime.UtcNow);
        // A reported value keeps the source time of its DataValue.
        Assert.Equal(sourceTime, Write(Analog, reported, spontaneous: true).Time);

        var polled = new DataValue(new Variant(2.5), StatusCodes.Good, sourceTime, DateTime.UtcNow);
        var before = DateTime.UtcNow.AddSeconds(-1);
        // A polled value with the same source time instead gets a recent time. Here recent means
        // later than one second before the write.
        Assert.True(Write(Analog, polled).Time > before);
    }
}
