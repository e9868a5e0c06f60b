using Xunit;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Services;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The calculator's rules, read through the running service's answers: voltage, drawouts, placards,
/// grounds, and the three trace types.
/// </summary>
[Collection("TmServer")]
public class TopologyCalculatorTests(TmServerFixture server)
{
    private const CimTopologyStatus V = CimTopologyStatus.VoltageOn;
    private const CimTopologyStatus G = CimTopologyStatus.GroundOn;
    private const CimTopologyStatus None = CimTopologyStatus.None;

    [Fact]
    public void Voltage_StopsAtWhatDoesNotConduct_AndAGeneratorPlacardFeeds()
    {
        using var model = new TopologyModel(server.Server);
        // a source whose own status is off feeds nothing
        var sourceOff = model.Add(110, itemType: 16, tmLink: model.Status(0));
        var lineOff = model.Add(108);
        model.Node(sourceOff, lineOff);
        // drawouts with a class: racked out (flag 1) or in test position (flag 2) do not conduct;
        // without a class the flags do not count
        var (maintenance, maintenanceLine) = Feeder(model, model.Status(1, 1, TmFlags.Status_1));
        var (checkup, checkupLine) = Feeder(model, model.Status(1, 1, TmFlags.Status_2));
        var (noClass, noClassLine) = Feeder(model, model.Status(1, 0, TmFlags.Status_1));
        // a gap placard takes a breaker without status out of the circuit
        var (gap, gapLine) = Feeder(model, null);
        model.Placard(gap, 2);
        // a generator placard makes a line a source
        var generatorLine = model.Add(108);
        var fedLine = model.Add(108);
        model.Node(generatorLine, fedLine);
        model.Placard(generatorLine, 3);
        model.Save();

        using var service = new TopologyService(server.Server);
        Assert.Equal([None, None, V, None, V, None, V, V, V, None, V, V],
            service.EquipmentStatus(sourceOff, lineOff, maintenance, maintenanceLine, checkup, checkupLine, noClass, noClassLine,
                gap, gapLine, generatorLine, fedLine));
    }

    [Fact]
    public void Ground_FromSwitchesOnAndGroundPlacards_NotThroughTransformers()
    {
        using var model = new TopologyModel(server.Server);
        var switchOn = model.Add(105, itemType: 20);
        var lineOn = model.Add(108);
        model.Node(switchOn, lineOn);
        model.Bind(switchOn, model.Status(1));
        var switchOff = model.Add(105, itemType: 21);
        var lineOff = model.Add(108);
        model.Node(switchOff, lineOff);
        model.Bind(switchOff, model.Status(0));
        // a portable ground (ground placard) behind a transformer: the transformer takes the ground
        // but does not pass it on; voltage passes a transformer
        var grounded = model.Add(108);
        var transformer = model.Add(122);
        var behind = model.Add(108);
        model.Node(grounded, transformer);
        model.Node(transformer, behind);
        model.Placard(grounded, 1);
        var source = model.Add(110, itemType: 16);
        var transformer2 = model.Add(123);
        var fed = model.Add(108);
        model.Node(source, transformer2);
        model.Node(transformer2, fed);
        model.Save();

        using var service = new TopologyService(server.Server);
        Assert.Equal([G, G, None, None, G, G, None, V, V, V],
            service.EquipmentStatus(switchOn, lineOn, switchOff, lineOff, grounded, transformer, behind, source, transformer2, fed));
    }

    [Fact]
    public void PlacardsAndPermittedGrounds_ChangedWhileRunning_AreFollowed()
    {
        using var model = new TopologyModel(server.Server);
        var (breaker, line) = Feeder(model, null);
        var other = model.Add(108);
        model.Node(other);
        model.Placard(line, 0);
        var permittedOnLine = model.PermittedGround(line, 0);
        var permittedElsewhere = model.PermittedGround(other, 1);
        model.Save();

        using var service = new TopologyService(server.Server);
        // a permitted place with a placard on it shows 1, one without shows 0
        Assert.Equal(1, service.GetStatus(permittedOnLine));
        Assert.Equal(0, service.GetStatus(permittedElsewhere));

        model.Placard(breaker, 2);
        model.Execute();
        Tms.MqttPublish(service.User, MqttKnownTopic.PlacardAdded, "{}");
        Assert.Equal(None, service.WaitForChange(line)[line]);

        var permittedOnBreaker = model.PermittedGround(breaker, 0);
        model.Execute();
        Tms.MqttPublish(service.User, MqttKnownTopic.PortableGroundPermitted, "{}");
        for (var i = 0; i < 50 && service.GetStatus(permittedOnBreaker) == 0; i++) Thread.Sleep(100);
        Assert.Equal(1, service.GetStatus(permittedOnBreaker));
    }

    /// <summary>
    /// A source feeds a target by a long way (two lines) listed first at the source's node and by a
    /// short way (a breaker). The first source found records the long way; the closest source the
    /// short one; All records no source at all.
    /// </summary>
    [Theory]
    [InlineData(TraceType.All, 0, 0)]
    [InlineData(TraceType.ToFirstSource, 4, 5)]
    [InlineData(TraceType.ToClosestSource, 3, 5)]
    public void TraceTypes_RecordTheSourcesAndRoutes(TraceType traceType, int routeLength, int affected)
    {
        using var model = new TopologyModel(server.Server);
        var source = model.Add(110, itemType: 16);
        var line1 = model.Add(108);
        var line2 = model.Add(108);
        var breaker = model.Add(101);
        var target = model.Add(108);
        model.Node(source, line1, breaker);
        model.Node(line1, line2);
        model.Node(line2, breaker, target);
        model.Save();

        using var service = new TopologyService(server.Server, traceType);
        Assert.Equal(V, service.EquipmentStatus(target)[0]);

        var traces = service.Request<MqttTopologyTraceResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTraces,
            new MqttTopologyTraceRequestDto { EquipmentId = target, Type = TmTopologyTraceType.VoltageSource }).Traces;
        Assert.Equal(routeLength == 0 ? 0 : 1, traces.Count);
        if (routeLength > 0)
        {
            Assert.Equal(routeLength, traces[0].EquipmentIds.Count);
            Assert.Equal(target, traces[0].EquipmentIds[0]);
            Assert.Equal(source, traces[0].EquipmentIds[^1]);
        }

        var sources = service.Request<MqttTopologyVoltageSourcesResponseDto>(MqttKnownTopic.ClientReqTopologyVoltageSources, null).Sources;
        Assert.Equal(affected, sources.Single(s => s.EquipmentId == source).AffectedEquipmentCount);
    }

    /// <summary>A source, then the breaker (bound to the status if one is given), then a line.</summary>
    private static (Guid Breaker, Guid Line) Feeder(TopologyModel model, TmAddr status)
    {
        var source = model.Add(110, itemType: 16);
        var breaker = model.Add(102);
        var line = model.Add(108);
        model.Node(source, breaker);
        model.Node(breaker, line);
        if (status != null)
        {
            model.Bind(breaker, status);
        }
        return (breaker, line);
    }
}
