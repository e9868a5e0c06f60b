/*
 * Keeps an in-memory copy of the network model read from the database and rebuilds it on request.
 * Connection events from TmWorker and model-change messages from IMqService only set flags, and
 * ExecuteAsync polls those flags once a second to run a first load or a reload. A load clears
 * every dictionary and refills them over one connection. It then links equipment, terminals and
 * connectivity nodes to each other and hands the collected statuses to TmWorker. Callers can await
 * WaitUntilModelUpdated, which combines the current _modelUpdateTcs task with _isModelLoaded to
 * wait for a finished, successful load.
 */
using System.Threading.Tasks;
using Belbeno.Oik.Topology.Models;
using Microsoft.Extensions.Hosting;
using System.Threading;
using Belbeno.Oik.Topology.Services;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Util;
using Belbeno.Oik.Topology.Interfaces;

namespace Belbeno.Oik.Topology.Workers;

public class CimWorker : BackgroundService
{
    private readonly DbService _dbService;
    private readonly TmWorker _tmWorker;
    private readonly IMqService _mqService;

    private bool _isFirstLoadRequested;
    private bool _isReloadRequested;
    /// <summary>
    /// True only from the end of a complete ExecuteLoadModel until the next ClearModel, so a load
    /// that throws leaves it false.
    /// </summary>
    private bool _isModelLoaded;

    /// <summary>
    /// The six dictionaries are cleared and refilled in place on each load, so references to them
    /// stay valid while their contents change, and readers can see an empty or partial model during
    /// a load.
    /// </summary>
    public Dictionary<Guid, CimEquipment> Equipment { get; } = [];
    public Dictionary<Guid, CimTerminal> Terminals { get; } = [];
    public Dictionary<Guid, CimConnectivityNode> ConnectivityNodes { get; } = [];
    public Dictionary<Guid, CimElement> VoltageSources { get; } = [];
    public Dictionary<Guid, CimElement> GroundSources { get; } = [];
    public Dictionary<Guid, TmStatus> TmStatuses { get; } = [];

    /// <summary>
    /// Each load replaces this with a new incomplete source and completes it in a finally block,
    /// whether the load succeeded or not. Because loads run one at a time from ExecuteAsync, the
    /// replaced source is always already complete.
    /// </summary>
    TaskCompletionSource _modelUpdateTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// The empty default handler lets Invoke run without a null check when nobody has subscribed.
    /// </summary>
    public event EventHandler UpdateStarted = (_, _) => { };

    public CimWorker(DbService dbService, TmWorker tmWorker, IMqService mqService)
    {
        _dbService = dbService;
        _tmWorker = tmWorker;
        _mqService = mqService;

        // чтобы ожидание обновления модели не зависало бы, если его запросить до первого обновления модели
        _modelUpdateTcs.TrySetResult();

        // The handlers only raise flags, so every load runs inside the ExecuteAsync loop, one at a
        // time.
        _tmWorker.FirstConnectedToServer += (_, _) => _isFirstLoadRequested = true;
        _tmWorker.ReconnectedToServer += (_, _) => _isReloadRequested = true;

        _mqService.ModelChanged += (_, _) => _isReloadRequested = true;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The first load runs before any reload on the same pass. A failed load leaves its flag
            // set, so it is retried on the next one-second tick.
            if (_isFirstLoadRequested)
            {
                try
                {
                    await LoadModelFirstTime(stoppingToken);
                    _isFirstLoadRequested = false;
                }
                catch (Exception)
                {
                    if (!stoppingToken.IsCancellationRequested)
                    {
                        Tms.PrintMessage("Ошибка загрузки модели из базы, запланировано повторение попытки");
                    }
                }
            }

            if (_isReloadRequested)
            {
                Tms.PrintDebug("Обнаружена необходимость обновления модели");

                try
                {
                    // Clearing the flag before loading means a request that arrives during the
                    // load triggers another reload on the next pass. On failure the flag is set
                    // back so the reload is retried.
                    _isReloadRequested = false;
                    await ReloadModel(stoppingToken);
                }
                catch (Exception)
                {
                    _isReloadRequested = true;
                    if (!stoppingToken.IsCancellationRequested)
                    {
                        Tms.PrintMessage("Ошибка загрузки модели из базы, запланировано повторение попытки");
                    }
                }
            }

            // On shutdown this delay throws OperationCanceledException, which ends ExecuteAsync.
            await Task.Delay(1000, stoppingToken);
        }
    }

    /// <summary>
    /// Returns once the awaited load has finished and the model is loaded. If that load failed,
    /// _isModelLoaded is false, so the method sleeps 50 ms and then awaits whichever source is
    /// current, which is the retry's once the retry begins. Cancellation surfaces as
    /// OperationCanceledException.
    /// </summary>
    public async Task WaitUntilModelUpdated(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            // ждём текущую попытку (если она уже есть)
            await _modelUpdateTcs.Task.WaitAsync(ct);

            // проверяем - модель реально загружена?
            if (_isModelLoaded)
                return;

            // если нет — дождались завершения, но модель может быть снова обновлена => ждём новую попытку
            await Task.Delay(50, ct);
        }

        ct.ThrowIfCancellationRequested();
    }

    private async Task LoadModelFirstTime(CancellationToken stoppingToken)
    {
        // The new source is created before UpdateStarted is raised, so a handler that calls
        // WaitUntilModelUpdated waits for this load and not for the finished previous one.
        _modelUpdateTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        UpdateStarted.Invoke(null, EventArgs.Empty);
        try
        {
            ClearModel();
            await ExecuteLoadModel(stoppingToken);
        }
        finally
        {
            _modelUpdateTcs.TrySetResult();
        }
    }

    private async Task ReloadModel(CancellationToken stoppingToken)
    {
        _modelUpdateTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        UpdateStarted.Invoke(null, EventArgs.Empty);
        try
        {
            // During this pause the old model is still in place and _isModelLoaded is still true,
            // but waiters are already blocked on the new source.
            await Task.Delay(2000, stoppingToken);
            ClearModel();
            await ExecuteLoadModel(stoppingToken);
        }
        finally
        {
            _modelUpdateTcs.TrySetResult();
        }
    }

    private void ClearModel()
    {
        // Lowering the flag first means that a load which throws partway leaves the model marked
        // as not loaded.
        _isModelLoaded = false;

        Equipment.Clear();
        Terminals.Clear();
        ConnectivityNodes.Clear();
        VoltageSources.Clear();
        GroundSources.Clear();
        TmStatuses.Clear();
    }

    /// <summary>
    /// Order matters here. Equipment must be filled before voltage sources, ground sources and
    /// status bindings, because those steps look equipment up by id and drop ids that are not
    /// found. Bindings run after voltage sources so that they override those statuses. Links are
    /// built only after every dictionary is full and the connection is disposed.
    /// </summary>
    private async Task ExecuteLoadModel(CancellationToken stoppingToken)
    {
        // загружаем из БД
        using (var db = _dbService.CreateConnection())
        {
            await db.OpenAsync(stoppingToken);

            await LoadEquipment(db);
            await LoadTerminals(db);
            await LoadConnectivityNodes(db);
            await LoadVoltageSources(db);
            await LoadGroundSources(db);
            await LoadTmStatusBindings(db);
        }

        // подготовка ссылок
        var sw = Stopwatch.StartNew();

        PrepareEquipmentLinks();
        PrepareTerminalsLinks();
        PrepareConnectivityNodesLinks();

        Tms.PrintDebug($"LINKS PREPARE {sw.ElapsedMilliseconds} ms");
        sw.Restart();

        await PrepareTmStatuses();

        Tms.PrintDebug($"TM STATUSES PREPARE {sw.ElapsedMilliseconds} ms");

        _isModelLoaded = true;
    }

    private async Task LoadEquipment(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        // ToDictionary throws on a repeated Id, which fails the whole load and leaves the flag set
        // for a retry.
        Equipment.AddRange((await _dbService.GetEquipment(db)).ToDictionary(x => x.Id, x => x));

        Tms.PrintDebug($"Equipment ({Equipment.Count}) LOAD {sw.ElapsedMilliseconds} ms");
    }

    private async Task LoadTerminals(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        Terminals.AddRange((await _dbService.GetTerminals(db)).ToDictionary(x => x.Id, x => x));

        Tms.PrintDebug($"Terminals ({Terminals.Count}) LOAD {sw.ElapsedMilliseconds} ms");
    }

    private async Task LoadConnectivityNodes(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        ConnectivityNodes.AddRange((await _dbService.GetConnectivityNodes(db)).ToDictionary(x => x.Id, x => x));

        Tms.PrintDebug($"ConnectivityNodes ({ConnectivityNodes.Count}) LOAD {sw.ElapsedMilliseconds} ms");
    }

    private async Task LoadVoltageSources(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        // Equipment whose address text does not parse as a status address is still recorded as a
        // voltage source, but it gets no status.
        foreach (var (EquipmentId, tmAddrText) in await _dbService.GetVoltageSources(db))
        {
            if (Equipment.TryGetValue(EquipmentId, out var equipment))
            {
                VoltageSources.Add(equipment.Id, equipment);

                if (TmAddr.TryParse(tmAddrText, out var tmAddr, TmType.Status))
                {
                    var status = new TmStatus(tmAddr);
                    equipment.TmStatus = status;
                    // TryAdd keeps the first status registered for an equipment id. A later
                    // binding replaces both this entry and equipment.TmStatus, so the two stay
                    // the same object.
                    TmStatuses.TryAdd(equipment.Id, status);
                }
            }
        }

        Tms.PrintDebug($"Voltage sources count = {VoltageSources.Count}, LOAD {sw.ElapsedMilliseconds} ms");
    }

    private async Task LoadGroundSources(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        foreach (var EquipmentId in await _dbService.GetGroundSources(db))
        {
            if (Equipment.TryGetValue(EquipmentId, out var equipment))
            {
                GroundSources.Add(equipment.Id, equipment);
            }
        }

        Tms.PrintDebug($"Ground sources count = {GroundSources.Count}, LOAD {sw.ElapsedMilliseconds} ms");
    }

    private async Task LoadTmStatusBindings(Npgsql.NpgsqlConnection db)
    {
        var sw = Stopwatch.StartNew();

        // Unlike the voltage-source step, the indexer lets the last binding win: bindings A and
        // then B for one equipment leave status B both in TmStatuses and in equipment.TmStatus.
        foreach (var tsBind in await _dbService.GetTmStatusBindings(db))
        {
            if (Equipment.TryGetValue(tsBind.EquipmentId, out var equipment))
            {
                var status = new TmStatus(tsBind.TmAddr);
                equipment.TmStatus = status;
                TmStatuses[equipment.Id] = status;
            }
        }

        Tms.PrintDebug($"Tm statuses count = {TmStatuses.Count}, LOAD {sw.ElapsedMilliseconds} ms");
    }

    /// <summary>
    /// Together the three Prepare methods link the graph in both directions: equipment to its
    /// terminals, terminals to their equipment, node and auxiliary equipment, and nodes to their
    /// terminals. Ids that have no loaded object are skipped without notice.
    /// </summary>
    private void PrepareEquipmentLinks()
    {
        foreach (var (_, equipment) in Equipment)
        {
            foreach (var terminalId in equipment.TerminalIds)
            {
                if (Terminals.TryGetValue(terminalId, out var terminal))
                {
                    equipment.Links.Add(terminal);
                }
            }
        }
    }

    private void PrepareTerminalsLinks()
    {
        foreach (var (_, terminal) in Terminals)
        {
            if (Equipment.TryGetValue(terminal.EquipmentId, out var equipment))
            {
                terminal.Links.Add(equipment);
            }

            if (ConnectivityNodes.TryGetValue(terminal.ConnectivityNodeId, out var node))
            {
                terminal.Links.Add(node);
            }

            // Auxiliary equipment is added to the same Links list after the owning equipment and
            // the node, reusing the equipment variable for the lookup.
            foreach (var equipmentId in terminal.AuxiliaryEquipmentIds)
            {
                if (Equipment.TryGetValue(equipmentId, out equipment))
                {
                    terminal.Links.Add(equipment);
                }
            }
        }
    }

    private void PrepareConnectivityNodesLinks()
    {
        foreach (var (_, connectivityNode) in ConnectivityNodes)
        {
            foreach (var terminalId in connectivityNode.TerminalIds)
            {
                if (Terminals.TryGetValue(terminalId, out var terminal))
                {
                    connectivityNode.Links.Add(terminal);
                }
            }
        }
    }

    private async Task PrepareTmStatuses()
    {
        // Only statuses collected during loading reach TmWorker, and this runs before
        // _isModelLoaded is set, so a failure here also leaves the model marked as not loaded.
        await _tmWorker.PrepareStatuses(TmStatuses.Values);
    }
}
