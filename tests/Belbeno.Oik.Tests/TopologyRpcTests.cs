/*
 * Builds one model that exercises every request the topology service answers and checks each
 * reply: element states, terminal states, the three trace types, and the voltage and ground source
 * lists. It then publishes a placement request and waits for the service to reload the model and
 * publish the whole topology again.
 */
using Xunit;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Each kind of request the service answers on the request's response topic, and the placement
/// request that reloads the model.
/// </summary>
[Collection("TmServer")]
public class TopologyRpcTests(TmServerFixture server)
{
    /// <summary>
    /// Voltage and ground at once, which every connected element of this model shows because the
    /// ground switch is on.
    /// </summary>
    private const CimTopologyStatus VG = CimTopologyStatus.VoltageOn | CimTopologyStatus.GroundOn;

    [Fact]
    public void EachRequest_IsAnsweredOnItsResponseTopic()
    {
        // source - breaker - line (+ ground switch on) - open breaker - line with a generator placard
        using var model = new TopologyModel(server.Server);
        var source = model.Add(110, itemType: 16);
        var breaker = model.Add(101);
        var line = model.Add(108);
        var groundSwitch = model.Add(105, itemType: 20);
        var open = model.Add(101);
        var generatorLine = model.Add(108);
        model.Node(source, breaker);
        model.Node(breaker, line, open);
        model.Node(line, groundSwitch);
        model.Node(open, generatorLine);
        // Both the breaker and the ground switch are on, so voltage and ground spread from source
        // to line; the open breaker, being off, stops the section.
        model.Bind(breaker, model.Status(1));
        model.Bind(groundSwitch, model.Status(1));
        model.Bind(open, model.Status(0));
        // The generator placard makes the line beyond the open breaker a portable voltage source.
        model.Placard(generatorLine, 3);
        model.Save();

        using var service = new TopologyService(server.Server);

        // An id that is not in the model is answered with None rather than left out, so the reply
        // lines up with the request by position.
        Assert.Equal([VG, VG, VG, VG, CimTopologyStatus.None],
            service.EquipmentStatus(source, breaker, line, groundSwitch, Guid.NewGuid()));

        var terminals = service.Request<MqttTopologyEquipmentTerminalsStatusResponseDto>(
            MqttKnownTopic.ClientReqTopologyEquipmentTerminalsStates,
            new MqttTopologyEquipmentTerminalsStatusRequestDto { EquipmentId = line }).Statuses;
        // The line sits in two connectivity nodes, so it has two terminals and the reply holds one
        // state for each.
        Assert.Equal([VG, VG], terminals);

        // A trace lists ids from the asked element back to its source.
        Assert.Equal([[line, breaker, source]], Trace(service, line, TmTopologyTraceType.VoltageSource));
        Assert.Equal([[line, groundSwitch]], Trace(service, line, TmTopologyTraceType.GroundSource));
        // the section ends at the open breaker
        var section = Assert.Single(Trace(service, line, TmTopologyTraceType.AdjacentSection));
        // Both sides are sorted, so only the membership of the section is checked, not its order.
        Assert.Equal(new[] { source, breaker, line, groundSwitch, open }.Order(), section.Order());

        var voltageSources = service.Request<MqttTopologyVoltageSourcesResponseDto>(MqttKnownTopic.ClientReqTopologyVoltageSources, null).Sources;
        var fixedSource = voltageSources.Single(s => s.EquipmentId == source);
        Assert.False(fixedSource.IsSourcePortable);
        // Five matches the five elements of the section above, from the source to the open
        // breaker.
        Assert.Equal(5, fixedSource.AffectedEquipmentCount);
        var portable = voltageSources.Single(s => s.EquipmentId == generatorLine);
        Assert.True(portable.IsSourcePortable);
        Assert.Equal(2, portable.AffectedEquipmentCount);

        var groundSources = service.Request<MqttTopologyGroundSourcesResponseDto>(MqttKnownTopic.ClientReqTopologyGroundSources, null).Sources;
        var ground = groundSources.Single(s => s.EquipmentId == groundSwitch);
        Assert.False(ground.IsSourcePortable);
        // The ground switch reaches as many elements as the fixed voltage source does, five.
        Assert.Equal(5, ground.AffectedEquipmentCount);

        // a new placement reloads the model and publishes the whole topology again
        Tms.MqttPublish(service.User, MqttKnownTopic.ITopoPlacementRequest, "{}");
        // The placement request has an empty payload; the service's answer is a new whole-topology
        // publication, after which states are asked again.
        service.WaitFor((uint)MqttKnownTopic.TopologyAllRelatedDataChanged);
        Assert.Equal([VG], service.EquipmentStatus(line));
    }

    /// <summary>
    /// Only the id lists of the traces are kept, so the asserts compare plain nested lists.
    /// </summary>
    private static List<List<Guid>> Trace(TopologyService service, Guid equipment, TmTopologyTraceType type) =>
        service.Request<MqttTopologyTraceResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTraces,
                new MqttTopologyTraceRequestDto { EquipmentId = equipment, Type = type })
            .Traces.Select(t => t.EquipmentIds).ToList();
}
