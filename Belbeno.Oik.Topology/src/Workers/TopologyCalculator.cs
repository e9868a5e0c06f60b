/*
 * Computes which network elements carry voltage or ground and publishes the result. The
 * constructor subscribes to model, telemetry, placard and permitted-ground events, and each
 * handler only sets a flag. ExecuteAsync polls these flags every 50 ms, reloads elements, placards
 * and ground-place states as needed, and reruns the trace. After a model load it publishes the
 * whole topology, otherwise only elements whose status changed since the last pass. The trace
 * walks Links recursively from each active source, in the way the configured TraceType sets.
 * TopologyCalculated returns a task that completes at the end of each calculation.
 */
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Interfaces;
using Belbeno.Oik.Topology.Models;
using Belbeno.Oik.Topology.Services;

namespace Belbeno.Oik.Topology.Workers;

public class TopologyCalculator : BackgroundService
{
    private readonly Config _config;
    private readonly CimWorker _cimWorker;
    private readonly DbService _dbService;
    private readonly TmWorker _tmWorker;
    private readonly IMqService _mqService;
    /// <summary>
    /// Every equipment, terminal and connectivity node of the model; the set that is cleared,
    /// traced over and compared between passes.
    /// </summary>
    private readonly List<CimElement> _elements = [];
    private readonly List<CimElement> _voltageSources = [];
    private readonly List<CimElement> _groundSources = [];
    /// <summary>
    /// Elements carrying a ground or generator placard; refilled by UpdatePlacards and treated as
    /// sources regardless of telemetry.
    /// </summary>
    private readonly List<CimElement> _portableGroundSources = [];
    private readonly List<CimElement> _portableVoltageSources = [];
    /// <summary>
    /// Reused buffer filled by PrepareTopologyChangedElements and handed to the publisher.
    /// </summary>
    private readonly List<CimElement> _changedElements = [];

    /// <summary>
    /// These flags are written by event handlers and read and cleared by the polling loop, so
    /// several events between two polls collapse into one recalculation.
    /// </summary>
    private bool _isModelUpdateStarted;
    private bool _isTmStatusChanged;
    private bool _isPlacardAddedOrRemoved;
    private bool _isPortableGroundPermittedOrForbidden;
    /// <summary>
    /// Continuations run asynchronously so code awaiting TopologyCalculated does not run inline on
    /// the calculating thread.
    /// </summary>
    private TaskCompletionSource _calculationTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task TopologyCalculated => _calculationTcs.Task;

    public TopologyCalculator(
        Config config,
        CimWorker cimWorker,
        TmWorker tmWorker,
        DbService dbService,
        IMqService mqService)
    {
        _config = config;
        _cimWorker = cimWorker;
        _tmWorker = tmWorker;
        _dbService = dbService;
        _mqService = mqService;

        _cimWorker.UpdateStarted +=
            (_, _) => _isModelUpdateStarted = true;

        _tmWorker.TmStatusChanged +=
            (_, _) => _isTmStatusChanged = true;

        _mqService.PlacardAddedOrRemoved +=
            (_, _) => _isPlacardAddedOrRemoved = true;

        _mqService.PortableGroundPermittedOrForbidden +=
            (_, _) => _isPortableGroundPermittedOrForbidden = true;

        // Completed at once, so awaiting TopologyCalculated before any calculation does not block.
        _calculationTcs.TrySetResult();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Set only after a model load, so a full publish happens only then; all other passes
        // publish differences.
        bool isFirst = false;
        bool shouldRecalculate = false;

        while (!stoppingToken.IsCancellationRequested)
        {
            if (_isModelUpdateStarted)
            {
                // The flag is cleared only after the model has finished updating, so the element
                // lists below are read from a complete model.
                await _cimWorker.WaitUntilModelUpdated(stoppingToken);
                _isModelUpdateStarted = false;
                Tms.PrintMessage("Данные модели загружены");

                // Elements must be rebuilt first because UpdatePlacards marks and collects from
                // _elements.
                PrepareCimElementsFromModel();
                await UpdatePlacards();
                await UpdatePermittedPortableGroundStatuses();

                isFirst = true;
                shouldRecalculate = true;
            }

            if (_isTmStatusChanged)
            {
                Tms.PrintDebug("Обнаружены изменения сигналов");
                // Cleared before recalculating, so a change arriving during the calculation sets
                // the flag again and is handled on the next pass.
                _isTmStatusChanged = false;
                shouldRecalculate = true;
            }

            if (_isPlacardAddedOrRemoved)
            {
                Tms.PrintDebug("Обнаружены изменения плакатов");
                _isPlacardAddedOrRemoved = false;
                await UpdatePlacards();
                await UpdatePermittedPortableGroundStatuses();
                shouldRecalculate = true;
            }

            // Only rewrites the ground-place signals; this branch on its own does not trigger a
            // recalculation.
            if (_isPortableGroundPermittedOrForbidden)
            {
                Tms.PrintDebug("Обнаружены изменения мест установки ПЗ");
                _isPortableGroundPermittedOrForbidden = false;
                await UpdatePermittedPortableGroundStatuses();
            }

            if (shouldRecalculate)
            {
                RecalculateTopology();
                if (isFirst)
                {
                    await HandleTopologyFirstCalculationResult();
                    isFirst = false;
                }
                else
                {
                    await HandleTopologyRecalculationResult();
                }
                shouldRecalculate = false;
            }

            // When stopping is requested the delay throws on cancellation, which ends the loop.
            await Task.Delay(50, stoppingToken);
        }
    }

    private void PrepareCimElementsFromModel()
    {
        _elements.Clear();
        _elements.AddRange(_cimWorker.Equipment.Values);
        _elements.AddRange(_cimWorker.Terminals.Values);
        _elements.AddRange(_cimWorker.ConnectivityNodes.Values);

        // Fixed voltage and ground sources come from the model; placard sources are collected
        // separately in UpdatePlacards.
        _voltageSources.Clear();
        _voltageSources.AddRange(_cimWorker.VoltageSources.Values);

        _groundSources.Clear();
        _groundSources.AddRange(_cimWorker.GroundSources.Values);
    }

    private async Task UpdatePlacards()
    {
        _portableGroundSources.Clear();
        _portableVoltageSources.Clear();

        var sw = System.Diagnostics.Stopwatch.StartNew();
        var (grounds, gaps, sources) = await _dbService.GetPlacards();
        Tms.PrintDebug($"Запрос ПЗ, расшиновок и генераторов: {sw.ElapsedMilliseconds} мс");
        sw.Restart();

        // Every element's flags are overwritten on each call, so a removed placard clears its
        // flag; only ground and generator placards add the element to a source list, while gap
        // placards set the flag only.
        foreach (CimElement element in _elements)
        {
            element.HasGapPlacard = gaps.Contains(element.Id);

            element.HasGroundPlacard = grounds.Contains(element.Id);
            if (element.HasGroundPlacard)
            {
                _portableGroundSources.Add(element);
            }

            element.HasGeneratorPlacard = sources.Contains(element.Id);
            if (element.HasGeneratorPlacard)
            {
                _portableVoltageSources.Add(element);
            }
        }

        Tms.PrintDebug($"Обработка данных ПЗ, расшиновок и генераторов: {sw.ElapsedMilliseconds} мс");
    }

    private async Task UpdatePermittedPortableGroundStatuses()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        IEnumerable<PermittedGround> permittedGrounds = await _dbService.GetPermittedGroundsWithTmStatuses();
        foreach (var p in permittedGrounds)
        {
            // Writes 0 only when IsActive is false and 1 otherwise; places are written one at a
            // time.
            await _tmWorker.SetStatus(p.TmAddr, p.IsActive != false ? 1 : 0);
        }
        Tms.PrintDebug($"Установлены состояния ТС для мест установки ПЗ: {sw.ElapsedMilliseconds} мс");
    }

    /// <summary>
    /// Основной метод расчёта узлов и состояний сигналов
    /// </summary>
    private void RecalculateTopology()
    {
        // A fresh task per run; the finally completes it even if Calculate throws, so waiters are
        // not left hanging.
        _calculationTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            Calculate();
        }
        finally
        {
            _calculationTcs.TrySetResult();
        }
    }

    private void Calculate()
    {
        PrintOnlyInDebugMode("Начат расчёт топологии");
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Tracing only adds marks and fills free slots, so the previous result must be wiped
        // first.
        ClearTopologyState();
        // Fixed voltage sources count only while they themselves conduct; generator placards are
        // always sources.
        foreach (CimElement producer in _voltageSources.Where(el => el.IsVoltageConductive))
        {
            SetVoltageToElement(producer, producer);
        }
        foreach (CimElement producer in _portableVoltageSources)
        {
            SetVoltageToElement(producer, producer);
        }
        // Fixed ground sources count only when they are equipment whose signal is on; ground
        // placards always count.
        foreach (var groundSource in _groundSources.Where(el => el is CimEquipment { TmStatus.IsOn: true }))
        {
            SetGroundToElement(groundSource, groundSource);
        }
        foreach (var groundSource in _portableGroundSources)
        {
            SetGroundToElement(groundSource, groundSource);
        }
        Tms.PrintDebug($"Топология рассчитана: {sw.ElapsedMilliseconds} мс");
    }

    /// <summary>
    /// Marks element as fed by source and recurses into its Links with the distance one higher, the
    /// source itself being at 1. Under All, an element already marked VoltageOn stops the walk, so
    /// each element is visited once however many sources reach it. Under ToFirstSource and
    /// ToClosestSource, up to MaxSources sources are recorded per element. A marked element that
    /// does not conduct keeps its mark but passes nothing on.
    /// </summary>
    private void SetVoltageToElement(CimElement element, CimElement source, int sourceDistance = 1)
    {
        switch (_config.TraceType)
        {
            case TraceType.All:
                if ((element.TopologyStatus & CimTopologyStatus.VoltageOn) > 0)
                {
                    return;
                }
                element.TopologyStatus |= CimTopologyStatus.VoltageOn;
                break;
            case TraceType.ToFirstSource:
            case TraceType.ToClosestSource:
                bool isSourceSet = false;
                // Slots fill from index 0 and are only emptied all together, so reaching a null
                // slot means this source is not yet recorded; if every slot holds another source,
                // isSourceSet stays false and the walk stops here.
                for (int i = 0; i < CimElement.MaxSources; i++)
                {
                    if (element.VoltageSources[i] == null)
                    {
                        element.VoltageSources[i] = source;
                        element.VoltageDistances[i] = (ushort)sourceDistance;
                        element.TopologyStatus |= CimTopologyStatus.VoltageOn;
                        isSourceSet = true;
                        break;
                    }

                    else if (element.VoltageSources[i] == source)
                    {
                        // Example: an element recorded at distance 5 from a source and reached
                        // again at distance 3 gets distance 3 and passes 4 onward; under
                        // ToFirstSource, or at an equal or longer distance, the second visit
                        // stops.
                        if (_config.TraceType == TraceType.ToClosestSource && element.VoltageDistances[i] > sourceDistance)
                        {
                            element.VoltageSources[i] = source;
                            element.VoltageDistances[i] = (ushort)sourceDistance;
                            isSourceSet = true;
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                if (!isSourceSet)
                {
                    return;
                }
                break;
        }

        if (!element.IsVoltageConductive)
        {
            return;
        }

        foreach (CimElement conductedElement in element.Links)
        {
            SetVoltageToElement(conductedElement, source, sourceDistance + 1);
        }
    }

    /// <summary>
    /// Same walk as SetVoltageToElement, using the ground slots, GroundOn and IsGroundConductive,
    /// so the two traces never interfere.
    /// </summary>
    private void SetGroundToElement(CimElement element, CimElement source, int sourceDistance = 1)
    {
        switch (_config.TraceType)
        {
            case TraceType.All:
                if ((element.TopologyStatus & CimTopologyStatus.GroundOn) > 0)
                {
                    return;
                }
                element.TopologyStatus |= CimTopologyStatus.GroundOn;
                break;
            case TraceType.ToFirstSource:
            case TraceType.ToClosestSource:
                bool isSourceSet = false;
                for (int i = 0; i < CimElement.MaxSources; i++)
                {
                    if (element.GroundSources[i] == null)
                    {
                        element.GroundSources[i] = source;
                        element.GroundDistances[i] = (ushort)sourceDistance;
                        element.TopologyStatus |= CimTopologyStatus.GroundOn;
                        isSourceSet = true;
                        break;
                    }

                    else if (element.GroundSources[i] == source)
                    {
                        if (_config.TraceType == TraceType.ToClosestSource && element.GroundDistances[i] > sourceDistance)
                        {
                            element.GroundSources[i] = source;
                            element.GroundDistances[i] = (ushort)sourceDistance;
                            isSourceSet = true;
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                if (!isSourceSet)
                {
                    return;
                }
                break;
        }

        if (!element.IsGroundConductive)
        {
            return;
        }
        
        foreach (CimElement conductedElement in element.Links)
        {
            SetGroundToElement(conductedElement, source, sourceDistance + 1);
        }
    }

    private async Task HandleTopologyFirstCalculationResult()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Sets the baseline before publishing, so the next recalculation is compared with this
        // result; a publish error is only logged, and the loop keeps running.
        CopyTopologyStateToPreviousValues();
        try
        {
            await _mqService.PublishChangedTopologyAll();
            Tms.PrintDebug($"Полная перезапись топологии: {sw.ElapsedMilliseconds} мс");
        }
        catch (Exception e)
        {
            Tms.PrintError($"Ошибка полной перезаписи топологии: {e.Message}");
        }
    }

    private async Task HandleTopologyRecalculationResult()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Also moves the baseline forward, so each change is published once.
        PrepareTopologyChangedElements();
        if (_changedElements.Count > 0)
        {
            try
            {
                await _mqService.PublishChangedTopologyElements(_changedElements);
                Tms.PrintDebug($"Запись изменения топологии: {sw.ElapsedMilliseconds} мс, изменено: {_changedElements.Count}");
            }
            catch (Exception e)
            {
                Tms.PrintError($"Ошибка записи изменения топологии: {e.Message}");
            }
        }
        else
        {
            Tms.PrintDebug("Изменений нет");
        }
    }

    /// <summary>
    /// Очищает результат предыдущего расчета топологии
    /// </summary>
    private void ClearTopologyState()
    {
        // Resets every slot as well as the status, since the slot search relies on empty slots
        // meaning no source.
        foreach (CimElement element in _elements)
        {
            element.TopologyStatus = CimTopologyStatus.None;
            for (int i = 0; i < CimElement.MaxSources; i++)
            {
                element.VoltageSources[i] = null;
                element.VoltageDistances[i] = 0;
                element.GroundSources[i] = null;
                element.GroundDistances[i] = 0;
            }
        }
    }

    private void CopyTopologyStateToPreviousValues()
    {
        foreach (CimElement element in _elements)
        {
            element.PreviousTopologyStatus = element.TopologyStatus;
        }
    }

    private void PrepareTopologyChangedElements()
    {
        _changedElements.Clear();
        foreach (CimElement element in _elements)
        {
            // Compares whole status values, so a change in either voltage or ground marks the
            // element as changed.
            if (element.TopologyStatus != element.PreviousTopologyStatus)
            {
                _changedElements.Add(element);
                element.PreviousTopologyStatus = element.TopologyStatus;
            }
        }
    }

    private void PrintOnlyInDebugMode(string message)
    {
        if (!_config.IsDebugMode)
        {
            return;
        }
        Tms.PrintDebug(message);
    }
}
