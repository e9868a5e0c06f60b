/*
 * Polls the server for new telemetry events on a timed loop and passes each new batch to the
 * registered monitors. It also tracks two alert digests, the list of unacked alerts and a combined
 * sound digest. StartAsync subscribes to API and message-queue notifications, loads user settings
 * and sets the event cursor before it starts the loop. StopAsync removes those subscriptions
 * before it stops the loop. Each loop pass reads the current server position, fetches events past
 * TailElix, then refreshes acks, both digests and the tail list, in that order. Notification
 * handlers only set SafeBoolean flags or forward notes, and the next pass consumes the flags;
 * other threads read digests and the tail list through locked getters.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Threads;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using Serilog.Events;

using Caliburn.Micro;

namespace AppBaseNs.TmServices
{
    public class TmEventBroker : AsyncLoopRunner, ITmEventBroker, IEventsDigestProvider
    {
        /// <summary>
        /// Passed to the base loop as its interval, and also used as the bound at which
        /// IterationNum wraps, so that counter runs from 0 to 999.
        /// </summary>
        private const int UpdateInterval = 1000;

        private readonly IServerService _serverService;
        private readonly IMqService _mqService;

        private bool _confAlertsAutoOpen;
        private bool _confAlertsAutoFilter;
        private bool _confAlertsAutoOpenMainScheme;
        /// <summary>
        /// True when either auto-open option is on; when false, alert raises never set
        /// _needRiseMachines and the loop never opens documents.
        /// </summary>
        private bool _confRiseMachines;

        /// <summary>
        /// Both digests are reset to default on each StartAsync and are replaced only when a fresh
        /// query compares unequal, under _digestSynchronizer.
        /// </summary>
        private EventsDigest _alertsDigest1;
        private AlertsDigest _alertsDigest2;

        /// <summary>
        /// Set for the whole of DoJobAsync so that an overlapping call is skipped instead of
        /// running a second MainIteration; ProceedException also clears it.
        /// </summary>
        private bool _inJob;
        /// <summary>
        /// Counts consecutive passes in which the server position was behind the tail; reaching 30
        /// resets the cursor.
        /// </summary>
        private int _abnormalCount;

        /// <summary>
        /// Cached result of the tag search in OpenMainSchemeAsync; stays null when nothing was
        /// found, so the search runs again next time.
        /// </summary>
        private DocumentDto _mainScheme;

        internal IOikDataApi Api { get; }


        public IEventsDigestProvider AlertsDigestProvider => this;


        public bool IsPause { get; set; }


        /// <summary>
        /// Running number given to each fetched event; ClearConfiguration sets it back to 0.
        /// </summary>
        public int NextEventNum { get; private set; }


        /// <summary>
        /// InitialElix is the starting position: either the recent-events preload or the first
        /// valid position that MainIteration reads. TailElix is the position after the last fetched
        /// batch, and while it is null, fetching starts from InitialElix.
        /// </summary>
        public TmEventElix InitialElix { get; private set; }
        public TmEventElix TailElix { get; private set; }

        public TmEventMonitor SoundMonitor { get; private set; }
        ITmEventMonitor ITmEventBroker.SoundMonitor => SoundMonitor;

        public List<TmEventMonitor> Monitors { get; } = [];

        /// <summary>
        /// Set from server callbacks and consumed by the loop, so ack refreshes and document
        /// opening run on the loop and not inside the callback.
        /// </summary>
        private readonly SafeBoolean _needUpdateServerStates = new SafeBoolean(false);
        private readonly SafeBoolean _needRiseMachines = new SafeBoolean(false);

        public event TmAlertsTailListEventHandler AlertsTailListChanged;
        public event TmEventsDigestEventHandler AlertsDigest1Changed;
        public event TmAlertsDigestEventHandler AlertsDigest2Changed;

        private readonly object _digestSynchronizer = new();
        private readonly object _alertsTailListSynchronizer = new();

        /// <summary>
        /// Copy of the last tail-list query, guarded by _alertsTailListSynchronizer; readers get a
        /// snapshot array.
        /// </summary>
        private readonly List<TmAlert> _alertsTailList = new();
        private readonly SafeBoolean _needRefreshAlertsTailList = new SafeBoolean(false);
        /// <summary>
        /// Zero ticks means the list has never been refreshed, which forces the first
        /// CheckAlertsTailList to query.
        /// </summary>
        private DateTime _alertsTailListRefreshTime = new(0);

        public EventsDigest GetAlertsDigest1()
        {
            lock (_digestSynchronizer)
            {
                return _alertsDigest1;
            }
        }

        public AlertsDigest GetAlertsDigest2()
        {
            lock (_digestSynchronizer)
            {
                return _alertsDigest2;
            }
        }

        public TmEventBroker(IInfrastructure infr, IOikDataApi api, IServerService serverService, ExecutionContextType executionContextType = ExecutionContextType.ThreadPool)
            : base("EventBroker", infr, executionContextType, UpdateInterval)
        {
            Api = api;

            _serverService = serverService;
            _mqService = infr.MqService;
        }

        /// <summary>
        /// Exposes AlertsDigest1Changed under the provider interface, so subscribers through either
        /// name receive the same notifications.
        /// </summary>
        event TmEventsDigestEventHandler IEventsDigestProvider.DigestChanged
        {
            add => AlertsDigest1Changed += value;
            remove => AlertsDigest1Changed -= value;
        }

        EventsDigest IEventsDigestProvider.GetDigest()
        {
            return GetAlertsDigest1();
        }

        /// <summary>
        /// Drops only the monitor configuration and the event numbering; the cursor and digests are
        /// left as they are.
        /// </summary>
        public void ClearConfiguration()
        {
            NextEventNum = 0;
            Monitors.Clear();
            SoundMonitor = null;
        }


        /// <summary>
        /// The monitor is built with a reference back to this broker. Complete picks the sound
        /// monitor from the list as it stands, so monitors added after Complete are not considered.
        /// </summary>
        public TmEventMonitor AddMonitor(TmEventBrokerDto.Monitor dto, UserSettingsDto userSettings)
        {
            var monitor = new TmEventMonitor(this, dto, userSettings);

            Monitors.Add(monitor);

            return monitor;
        }


        /// <summary>
        /// The first monitor in list order with UseSound becomes SoundMonitor and gets
        /// UseSoundInternal set. Later monitors with UseSound are passed over, and their
        /// UseSoundInternal is not changed here. If no monitor has UseSound, SoundMonitor stays
        /// null.
        /// </summary>
        public void Complete()
        {
            SoundMonitor = null;

            foreach (var monitor in Monitors)
            {
                if (!monitor.UseSound)
                    continue;

                if (SoundMonitor == null)
                {
                    SoundMonitor = monitor;
                    monitor.UseSoundInternal = true;
                }
            }
        }

        public override async Task StartAsync()
        {
            if (JoFeature.LoopLifecycleLog.IsEnabled)
                JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: StartAsync 0");

            // Resetting to default means the first query after a restart raises the change events
            // again, unless the query also returns the default value.
            _alertsDigest1 = default;
            _alertsDigest2 = default;

            _soundDigest = default;
            _eventsSoundDigest = default;
            _alertsSoundDigest = default;


            // Subscriptions are made before the loop starts, so acks and alert changes that arrive
            // during startup already set their flags.
            Api.TmEventsAcked += OnServerAcked;
            Api.TmAlertsChanged += OnServerAlertsChanged;
            _mqService.SubscribeToUserActionsLog(OnUserActionAdded);
            _mqService.SubscribeToEventNotes(OnTmEventNotes, OnUserActionNotes);

            var settings = Infr.DataContext.GetUserSettings();

            _confAlertsAutoOpen = settings.AlertsAutoOpen;
            _confAlertsAutoFilter = settings.AlertsAutoFilter;
            _confAlertsAutoOpenMainScheme = settings.AlertsAutoOpenMainScheme;
            _confRiseMachines = _confAlertsAutoOpen || _confAlertsAutoOpenMainScheme;


            // ResetCursor clears InitialElix. Without the preload below, the first loop pass only
            // records the current position and fetches nothing; with the preload, that first pass
            // fetches events newer than the recent-events position.
            ResetCursor();

            if ((int)settings.MonitorEventPreloadRecent > 0)
                InitialElix = await Api.GetRecentEventsElix((int)settings.MonitorEventPreloadRecent, 24, TmEventTypes.Any);

            // The loop starts only after the settings and the cursor are ready.
            await base.StartAsync();

            if (JoFeature.LoopLifecycleLog.IsEnabled)
                JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: StartAsync 100");
        }

        private void ResetCursor()
        {
            _abnormalCount = 0;
            InitialElix = null;
            TailElix = null;
        }

        public override async Task StopAsync()
        {
            if (JoFeature.LoopLifecycleLog.IsEnabled)
                JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: StopAsync 0");


            Api.TmEventsAcked -= OnServerAcked;
            Api.TmAlertsChanged -= OnServerAlertsChanged;
            _mqService.UnsubscribeFromUserActionsLog(OnUserActionAdded);
            _mqService.UnsubscribeFromEventNotes(OnTmEventNotes, OnUserActionNotes);


            if (JoFeature.LoopLifecycleLog.IsEnabled)
                JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: StopAsync 1");

            await base.StopAsync();

            if (JoFeature.LoopLifecycleLog.IsEnabled)
                JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: StopAsync 100");
        }


        #region AsyncLoopRunner overrides ---------------------------------------------------------

        protected override Task OnLoopBegin(CancellationToken stopToken)
        {
            JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: OnLoopBegin");
            return Task.CompletedTask;
        }

        protected override Task OnLoopEnd(CancellationToken stopToken)
        {
            JoLog.Write(LogEventLevel.Information, 2, 20, () => $"TmEventBroker: OnLoopEnd");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any Npgsql error, or an OikException with SqlError, is reported to the server service as
        /// an access problem; other exceptions are only logged. _inJob is cleared so that the next
        /// DoJobAsync call is not skipped.
        /// </summary>
        protected override void ProceedException(Exception exception, CancellationToken stopToken)
        {
            Serilog.Log.Error(exception, "TmEventBroker Exception");

            if (exception is NpgsqlException
                || exception is OikException { ErrorCode: OikErrorCode.SqlError }
                )
            {
                _serverService.NotifyOfAccessProblem();
            }

            _inJob = false;
        }

        public int IterationNum { get; private set; }
        public DateTime IterationDt { get; private set; }
        public string WorkPoint { get; private set; }

        /// <summary>
        /// IterationNum and IterationDt advance even while paused or disconnected, so they show the
        /// loop is still ticking. MainIteration runs only when the broker is not paused and the
        /// server is connected.
        /// </summary>
        protected override async Task DoJobAsync(CancellationToken stopToken)
        {
            if (_inJob)
            {
                JoLog.Write(LogEventLevel.Warning, "TmEventBroker: SKIP ITERATION");
                return;
            }

            _inJob = true;

            try
            {
                // Wraps at UpdateInterval: 998, 999, then 0.
                IterationNum = (IterationNum + 1) % UpdateInterval;
                IterationDt = DateTime.Now;

                if (IsPause)
                    return;

                if (!_serverService.IsConnected)
                    return;

                await MainIteration();
            }
            finally
            {
                _inJob = false;
            }
        }

        #endregion


        private async Task MainIteration()
        {
            WorkPoint = "1";
            var newElix = await Api.GetCurrentEventsElix().ConfigureAwait(false);

            WorkPoint = "2";
            // A null position or an M of 0 is treated as the server being unreachable, while an
            // invalid position is only logged. In both cases nothing else in this pass runs.
            if (newElix == null || newElix.M == 0)
            {
                Serilog.Log.Error("Api.GetCurrentEventsElix() -> 0.0");
                _serverService.NotifyOfAccessProblem();

                WorkPoint = "2-1";
                return;
            }

            if (!IsValidElix(newElix))
            {
                Serilog.Log.Error("Api.GetCurrentEventsElix() -> INVALID");
                return;
            }


            // First valid reading when nothing was preloaded: it becomes the start point, and
            // fetching waits until the next pass.
            if (InitialElix == null)
            {
                InitialElix = newElix;
                return;
            }

            var tailElix = TailElix ?? InitialElix;
            TmEventElix cursorElix = null;

            // A result of 0, or any value other than -1, 0 or 1, leaves cursorElix null. No fetch
            // happens then, but the refresh steps below still run.
            switch (newElix.CompareTo(tailElix))
            {
                case -1:
                    // newElix < tailElix {abnormal!!}
                    JoLog.Write(LogEventLevel.Information, 2, 1, () => $"TmEventBroker: newElix:{newElix} < Tail:{tailElix}");

                    // Counts 1 to 29 still fetch from the tail. On the 30th consecutive backwards
                    // reading the cursor is reset, which zeroes the counter, and the next pass
                    // anchors again at the server's current position.
                    if (++_abnormalCount == 30)
                    {
                        JoLog.Write(LogEventLevel.Information, 2, 1, "TmEventBroker: Reset Elix Cursor");
                        ResetCursor();
                        return;
                    }
                    else
                    {
                        cursorElix = tailElix;
                    }
                    break;

                case 0:
                    // newElix == tailElix {nothing todo}
                    _abnormalCount = 0;
                    break;

                case 1:
                    // newElix > tailElix {normal}
                    _abnormalCount = 0;
                    cursorElix = tailElix;
                    break;
            }


            // Fetching runs before the ack and digest steps, so monitors already hold the new
            // events when acks are collected from them.
            if (cursorElix != null)
            {
                WorkPoint = "Fetch-beg";
                await FetchNewEvents(cursorElix).ConfigureAwait(false);
                WorkPoint = "Fetch-end";
            }


            WorkPoint = "UpdateServerAckedIfNeed-beg";
            await UpdateServerAckedIfNeed().ConfigureAwait(false);
            WorkPoint = "UpdateServerAckedIfNeed-end";


            WorkPoint = "CheckAlertsDigest1-beg";
            await CheckAlertsDigest1();

            WorkPoint = "CheckAlertsDigest2-beg";
            await CheckAlertsDigest2();


            WorkPoint = "CheckAlertsTailList-beg";
            await CheckAlertsTailList();
            WorkPoint = "CheckAlertsTailList-end";

            // The flag is consumed only when auto-opening is configured and login is complete; if
            // login is not yet done, the flag stays set for a later pass.
            if (_confRiseMachines && Infr.IsLoginAfterDone && _needRiseMachines.SetFalse())
            {
                Execute.BeginOnUIThread(() =>
                {
                    if (!Infr.IsLoginAfterDone)
                        return;  // повторно проверяем, даже если изменилось из вне.. чтоб 100%... bы уверен

                    if (_confAlertsAutoOpen)
                    {
                        // Opens the alerts document; with auto-filter on, its view filter is reset
                        // to importance 3.
                        var ad = Infr.Shell.ShowDocument<IAlertsDocumentBase>(VarKeys.Alerts);
                        if (_confAlertsAutoFilter)
                        {
                            ad.ResetViewFilterToImportance3();
                        }
                    }

                    if (_confAlertsAutoOpenMainScheme)
                    {
                        OpenMainSchemeAsync();
                    }
                });
            }
        }

        private async Task OpenMainSchemeAsync()
        {
            // Uses the first document carrying the tag; an empty result leaves the cache null.
            if (_mainScheme == null)
            {
                var schemeList = await Infr.DbService.FindDocumentsByTag("Главная схема");
                _mainScheme = schemeList.ElementAtOrDefault(0);
            }

            if (_mainScheme == null)
                return;

            await Infr.Shell.OpenDocumentWithGlobalDocId(_mainScheme.Id, DataServices.DocumentType.Undefined, null, null);
        }

        /// <summary>
        /// The query runs outside the lock. Only the comparison and assignment are locked, and the
        /// sound update and the event are raised after the lock is released.
        /// </summary>
        private async Task CheckAlertsDigest1()
        {
            var alertsDigest = await Infr.DbService.GetActiveAlertsDigest1();
            WorkPoint = "CheckAlertsDigest1 GOT Data";
            var changed = false;


            lock (_digestSynchronizer)
            {
                if (!_alertsDigest1.Equals(alertsDigest))
                {
                    _alertsDigest1 = alertsDigest;
                    changed = true;
                }
            }

            WorkPoint = "CheckAlertsDigest1 lock DONE";
            if (changed)
            {
                // The digest's unacked importances feed the alerts half of the sound digest.
                UpdateSoundDigestFromAlerts(alertsDigest.Unacked);

                AlertsDigest1Changed?.Invoke(this, new EventArgs<EventsDigest>(alertsDigest));
            }

            WorkPoint = "CheckAlertsDigest1 100";
        }

        private async Task CheckAlertsDigest2()
        {
            // With no subscriber, the query is skipped and the stored digest is not updated. A
            // later subscriber is notified once a query returns a value that differs from the
            // stored one.
            if (AlertsDigest2Changed == null)
                return;

            var alertsDigest = await Infr.DbService.GetAlertsDigest();
            WorkPoint = "CheckAlertsDigest2 GOT Data";
            var changed = false;


            lock (_digestSynchronizer)
            {
                if (!_alertsDigest2.Equals(alertsDigest))
                {
                    _alertsDigest2 = alertsDigest;
                    changed = true;
                }
            }

            WorkPoint = "CheckAlertsDigest2 lock DONE";
            if (changed)
            {
                AlertsDigest2Changed?.Invoke(this, new EventArgs<AlertsDigest>(alertsDigest));
            }

            WorkPoint = "CheckAlertsDigest2 100";
        }

        private async Task CheckAlertsTailList()
        {
            // Refreshes when an alerts-changed notification arrived, when the list has never been
            // refreshed, or when 11,000 ms have passed since the last refresh. SetFalse is
            // evaluated first, so a pending flag is consumed on every call.
            if (!_needRefreshAlertsTailList.SetFalse() && _alertsTailListRefreshTime.Ticks != 0
                && DateTime.Now.Subtract(_alertsTailListRefreshTime).TotalMilliseconds < 11_000)
            {
                return;
            }

            var raw = await Infr.DbService.GetActiveUnackedAlertsTailList(true);

            WorkPoint = "CheckAlertsTailList GOT Data";
            _alertsTailListRefreshTime = DateTime.Now;

            lock (_alertsTailListSynchronizer)
            {
                _alertsTailList.Clear();
                if (raw != null)
                {
                    foreach (var item in raw)
                        _alertsTailList.Add(item);
                }
            }

            WorkPoint = "CheckAlertsTailList lock DONE";
            // Subscribers receive the raw query result, which may be null; in that case the stored
            // copy is simply empty.
            AlertsTailListChanged?.Invoke(this, new EventArgs<IList<TmAlert>>(raw));

            WorkPoint = "CheckAlertsTailList 100";
        }

        public IList<TmAlert> GetAlertsTailList()
        {
            lock (_alertsTailListSynchronizer)
            {
                // Returns a new array, so callers never see the stored list change under them.
                return _alertsTailList.ToArray();
            }
        }



        private async Task FetchNewEvents(TmEventElix fromMoreThanElix)
        {
            WorkPoint = "Api.GetCurrentEvents-beg";
            var (highE, elix) = await Api.GetCurrentEvents(fromMoreThanElix);

            if (highE == null || highE.Count == 0 || elix == null)
                return;

            if (!IsValidElix(elix))
            {
                Serilog.Log.Error($"Api.GetCurrentEvents() -> invalid elix");
                throw new Exception($"ERROR Api.GetCurrentEvents() : returned INVALID elix");
            }

            // The returned position must be strictly past TailElix. An equal or earlier position
            // throws, which leaves TailElix and the monitors unchanged.
            if (TailElix != null && elix.CompareTo(TailElix) != 1) // newElix <= TailElix
            {
                Serilog.Log.Error($"Api.GetCurrentEvents() -> elix less than work cursor");
                throw new Exception($"ERROR Api.GetCurrentEvents() : returned elix <= Work Cursor");
            }


            // Numbers continue across batches: with NextEventNum at 10 and three events, the
            // events get 11, 12 and 13.
            foreach (var e in highE)
                e.Num = ++NextEventNum;

            WorkPoint = "FetchNewEvents - 10";
            foreach (var monitor in Monitors)
                monitor.RegisterNewEvents(highE);

            WorkPoint = "FetchNewEvents - 11";
            // TailElix advances only after every monitor has the batch; if a monitor throws, the
            // same range is fetched again on the next pass.
            TailElix = elix;
        }

        // На распределение новых событий по мониторам не влияют

        private void OnServerAcked(object s, EventArgs ea)
        {
            _needUpdateServerStates.SetTrue();
        }

        // На распределение новых событий по мониторам не влияют

        private void OnServerAlertsChanged(object s, TmAlertEventArgs ea)
        {
            // Any alert change requests a tail-list refresh; only a raise whose importance
            // includes Imp3 requests the auto-open step.
            _needRefreshAlertsTailList.SetTrue();

            if (_confRiseMachines && ea.Reason == TmAlertEventReason.Raise
                && ea.Importance.HasFlag(TmEventImportances.Imp3))
            {
                _needRiseMachines.SetTrue();
            }
        }

        /// <summary>
        /// User actions go straight to the monitors as one-element batches, without a NextEventNum
        /// and without moving the event cursor.
        /// </summary>
        private void OnUserActionAdded(TmUserAction userAction)
        {
            WorkPoint = "OnUserActionsAdded - beg";
            foreach (var monitor in Monitors)
                monitor.RegisterNewEvents([userAction]);
            WorkPoint = "OnUserActionsAdded - end";
        }

        private void OnTmEventNotes(TmEventNotesDto dto)
        {
            foreach (var monitor in Monitors)
                monitor.RegisterNotes(dto);
        }

        private void OnUserActionNotes(UserActionNotesDto dto)
        {
            foreach (var monitor in Monitors)
                monitor.RegisterNotes(dto);
        }

        private async Task UpdateServerAckedIfNeed()
        {
            if (!_needUpdateServerStates.Value) // чтобы каждый раз не зачехлять/разичхлять
                return;

            // The flag is cleared before the refresh, so an ack that arrives during the refresh
            // sets it again for the next pass.
            if (_needUpdateServerStates.SetFalse())
            {
                await UpdateServerAcked();
            }
        }

        private async Task UpdateServerAcked()
        {
            if (Monitors.Count == 0)
                return;

            // The set removes duplicates when several monitors hold the same event.
            var unackedEvents = new HashSet<TmEvent>();

            foreach (var monitor in Monitors)
            {
                monitor.CollectServerUnackedEvents(unackedEvents);
            }

            if (unackedEvents.Count == 0)
                return;

            await Api.UpdateAckedEventsIfAny(unackedEvents.ToList());
            // Only events whose IsAcked is true after the server call are passed on to the
            // monitors.
            var ackedList = unackedEvents.Where(ev => ev.IsAcked).ToList();
            if (ackedList.Count == 0)
                return;

            foreach (var monitor in Monitors)
            {
                monitor.RegisterServerAcked(ackedList);
            }
        }

        IReadOnlyCollection<TmEventMonitor> ITmEventBroker.GetMonitors()
        {
            return Monitors.AsReadOnly();
        }

        /// <summary>
        /// Matching ignores case under the invariant culture. Null or empty ids give null, and with
        /// duplicate ids the first monitor in list order wins.
        /// </summary>
        public ITmEventMonitor FindMonitor(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            return Monitors.FirstOrDefault(it => id.Equals(it.Id, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Same lookup as above, limited to monitors of type T; a monitor with a matching id but
        /// another type is not returned.
        /// </summary>
        public T FindMonitor<T>(string id) where T : class, ITmEventMonitor
        {
            if (string.IsNullOrEmpty(id))
                return null;

            return Monitors.OfType<T>().FirstOrDefault(it => id.Equals(it.Id, StringComparison.InvariantCultureIgnoreCase));
        }

        public IList<VarKeyPresentation> GetMonitorsAsVarKeys()
        {
            return Monitors.Select(
                monitor => new VarKeyPresentation(new VarKey(monitor.Id), monitor.Name)).ToList();
        }

        public IList<VarKeyPresentation> GetMonitorsAsVarKeys<T>() where T : class, ITmEventMonitor
        {
            return Monitors.OfType<T>().Select(
                monitor => new VarKeyPresentation(new VarKey(monitor.Id), monitor.Name)).ToList();
        }

        /// <summary>
        /// Orders by M, then by R: with M equal, R 5 against R 7 gives -1; a larger M gives 1
        /// whatever R is.
        /// </summary>
        private static int CompareEventElixes(TmEventElix item1, TmEventElix other)
        {
            if (item1.R == other.R && item1.M == other.M)
                return 0;

            if (item1.M < other.M || (item1.M == other.M && item1.R < other.R))
                return -1;

            return 1;
        }

        /// <summary>
        /// A position is valid only when the low 16 bits of M are zero: M = 0x20000 passes, M =
        /// 0x20001 fails.
        /// </summary>
        private bool IsValidElix(TmEventElix elix)
        {
            if ((elix.M & 0xFFFF) != 0)
                return false;

            return true;
        }

        #region  SoundDigest -------------------------------------------------------

        private TmEventImportances _soundDigest;
        private TmEventImportances _eventsSoundDigest;
        private TmEventImportances _alertsSoundDigest;


        public event SoundDigestEventHandler SoundDigestChanged;

        public TmEventImportances GetSoundDigest()
        {
            lock (_digestSynchronizer)
            {
                return _soundDigest;
            }
        }

        /// <summary>
        /// Events and alerts each keep their own importance flags, and the published sound digest
        /// is their bitwise OR.
        /// </summary>
        internal void UpdateSoundDigestFromEvents(TmEventImportances digest)
        {
            _eventsSoundDigest = digest;
            UpdateSoundDigest();
        }

        internal void UpdateSoundDigestFromAlerts(TmEventImportances digest)
        {
            _alertsSoundDigest = digest;
            UpdateSoundDigest();
        }

        private void UpdateSoundDigest()
        {
            var result = _eventsSoundDigest | _alertsSoundDigest;

            // SoundDigestChanged fires only when the OR result differs from the last published
            // value.
            if (result == _soundDigest)
                return;

            _soundDigest = result;
            SoundDigestChanged?.Invoke(this, new EventArgs<TmEventImportances>(result));
        }


        #endregion
    }
}
