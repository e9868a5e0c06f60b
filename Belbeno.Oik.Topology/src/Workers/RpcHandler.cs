using System.Threading.Channels;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Interfaces;
using Belbeno.Oik.Topology.Models;

namespace Belbeno.Oik.Topology.Workers;

/// <summary>
/// Answers the topology requests raised by IMqService from the model CimWorker loaded and the state
/// TopologyCalculator computed. Requests are queued and answered one by one, each once the model is
/// loaded and no calculation is running; the reply goes to the request's response topic.
/// </summary>
public class RpcHandler : BackgroundService
{
    private readonly IMqService _mqService;
    private readonly CimWorker _cimWorker;
    private readonly TopologyCalculator _topologyCalculator;
    private readonly Channel<Func<Task>> _requests = Channel.CreateUnbounded<Func<Task>>();

    public RpcHandler(IMqService mqService, CimWorker cimWorker, TopologyCalculator topologyCalculator)
    {
        _mqService = mqService;
        _cimWorker = cimWorker;
        _topologyCalculator = topologyCalculator;

        _mqService.EquipmentStatusRequested += (_, e) => _requests.Writer.TryWrite(() => AnswerEquipmentStatus(e));
        _mqService.EquipmentTerminalsStatusRequested += (_, e) => _requests.Writer.TryWrite(() => AnswerEquipmentTerminalsStatus(e));
        _mqService.TraceRequested += (_, e) => _requests.Writer.TryWrite(() => AnswerTrace(e));
        _mqService.VoltageSourcesRequested += (_, e) => _requests.Writer.TryWrite(() => AnswerVoltageSources(e));
        _mqService.GroundSourcesRequested += (_, e) => _requests.Writer.TryWrite(() => AnswerGroundSources(e));
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await foreach (var answer in _requests.Reader.ReadAllAsync(stoppingToken))
        {
            try
            {
                await _cimWorker.WaitUntilModelUpdated(stoppingToken);
                await _topologyCalculator.TopologyCalculated.WaitAsync(stoppingToken);
                await answer();
            }
            catch (Exception e) when (!stoppingToken.IsCancellationRequested)
            {
                Tms.PrintError("Ошибка ответа на запрос топологии: " + e.Message);
            }
        }
    }

    /// <summary>
    /// One status per requested id, in the request's order; an unknown id gets None.
    /// </summary>
    private Task AnswerEquipmentStatus(MqttRpcEventArgs e)
    {
        var request = (MqttTopologyEquipmentStatusRequestDto)e.RequestDto;
        var statuses = request.EquipmentIds
            .Select(id => _cimWorker.Equipment.TryGetValue(id, out var equipment)
                ? equipment.TopologyStatus
                : CimTopologyStatus.None)
            .ToList();
        return _mqService.PublishEquipmentStatusResponse(e.ResponseTopic, statuses);
    }

    /// <summary>
    /// The statuses of the equipment's terminals in its terminal order (the auxiliary one last).
    /// </summary>
    private Task AnswerEquipmentTerminalsStatus(MqttRpcEventArgs e)
    {
        var request = (MqttTopologyEquipmentTerminalsStatusRequestDto)e.RequestDto;
        var statuses = new List<CimTopologyStatus>();
        if (_cimWorker.Equipment.TryGetValue(request.EquipmentId, out var equipment))
        {
            foreach (var terminalId in equipment.TerminalIds)
            {
                if (_cimWorker.Terminals.TryGetValue(terminalId, out var terminal))
                {
                    statuses.Add(terminal.TopologyStatus);
                }
            }
        }
        return _mqService.PublishEquipmentTerminalsStatusResponse(e.ResponseTopic, statuses);
    }

    private Task AnswerTrace(MqttRpcEventArgs e)
    {
        var request = (MqttTopologyTraceRequestDto)e.RequestDto;
        var trace = new List<List<CimElement>>();
        if (_cimWorker.Equipment.TryGetValue(request.EquipmentId, out var equipment))
        {
            switch (request.Type)
            {
                case TmTopologyTraceType.VoltageSource:
                    trace = TraceToSources(equipment, el => el.VoltageSources, el => el.VoltageDistances,
                        el => el.IsVoltageConductive);
                    break;
                case TmTopologyTraceType.GroundSource:
                    trace = TraceToSources(equipment, el => el.GroundSources, el => el.GroundDistances,
                        el => el.IsGroundConductive);
                    break;
                case TmTopologyTraceType.AdjacentSection:
                    trace.Add(TraceAdjacentSection(equipment));
                    break;
            }
        }
        return _mqService.PublishTraceResponse(e.ResponseTopic, trace);
    }

    /// <summary>
    /// One route per source recorded on the element: from the element, each step goes to a link
    /// that passed on the same source one hop closer, down to the source (distance 1). The route
    /// holds the equipment on it. Nothing is recorded when the trace type is All.
    /// </summary>
    private static List<List<CimElement>> TraceToSources(CimElement start,
        Func<CimElement, CimElement[]> sources, Func<CimElement, ushort[]> distances, Func<CimElement, bool> isConductive)
    {
        var routes = new List<List<CimElement>>();
        for (int i = 0; i < CimElement.MaxSources; i++)
        {
            CimElement source = sources(start)[i];
            if (source == null)
            {
                continue;
            }

            var route = new List<CimElement>();
            CimElement current = start;
            int distance = distances(start)[i];
            while (current != null)
            {
                if (current is CimEquipment)
                {
                    route.Add(current);
                }
                if (distance <= 1)
                {
                    break;
                }
                distance--;
                current = current.Links.FirstOrDefault(link => isConductive(link)
                    && Array.IndexOf(sources(link), source) is var j && j >= 0 && distances(link)[j] == distance);
            }
            routes.Add(route);
        }
        return routes;
    }

    /// <summary>
    /// The equipment of the section the element belongs to: everything reached from it through
    /// conducting elements, with the non-conducting equipment that bounds the section. The element
    /// itself opens onto every side even when it does not conduct.
    /// </summary>
    private static List<CimElement> TraceAdjacentSection(CimEquipment start)
    {
        var section = new List<CimElement>();
        var visited = new HashSet<CimElement> { start };
        var toVisit = new Queue<CimElement>();
        toVisit.Enqueue(start);
        while (toVisit.Count > 0)
        {
            CimElement element = toVisit.Dequeue();
            if (element is CimEquipment)
            {
                section.Add(element);
            }
            if (element != start && !element.IsVoltageConductive)
            {
                continue;
            }
            foreach (CimElement link in element.Links)
            {
                if (visited.Add(link))
                {
                    toVisit.Enqueue(link);
                }
            }
        }
        return section;
    }

    /// <summary>
    /// The fixed voltage sources, then the equipment with a generator placard.
    /// </summary>
    private Task AnswerVoltageSources(MqttRpcEventArgs e)
    {
        var sources = _cimWorker.VoltageSources.Values
            .Select(source => CreateSourceDto(source, false, el => el.VoltageSources))
            .Concat(_cimWorker.Equipment.Values.Where(el => el.HasGeneratorPlacard)
                .Select(source => CreateSourceDto(source, true, el => el.VoltageSources)))
            .ToList();
        return _mqService.PublishVoltageSourcesResponse(e.ResponseTopic, sources);
    }

    /// <summary>
    /// The fixed ground sources, then the equipment with a ground placard (portable grounds).
    /// </summary>
    private Task AnswerGroundSources(MqttRpcEventArgs e)
    {
        var sources = _cimWorker.GroundSources.Values
            .Select(source => CreateSourceDto(source, false, el => el.GroundSources))
            .Concat(_cimWorker.Equipment.Values.Where(el => el.HasGroundPlacard)
                .Select(source => CreateSourceDto(source, true, el => el.GroundSources)))
            .ToList();
        return _mqService.PublishGroundSourcesResponse(e.ResponseTopic, sources);
    }

    /// <summary>
    /// The affected equipment are those that recorded the source.
    /// </summary>
    private MqttTopologySourceDto CreateSourceDto(CimElement source, bool isPortable, Func<CimElement, CimElement[]> sources)
    {
        return new MqttTopologySourceDto
        {
            EquipmentId = source.Id,
            AffectedEquipmentCount = _cimWorker.Equipment.Values.Count(el => sources(el).Contains(source)),
            IsSourcePortable = isPortable
        };
    }
}
