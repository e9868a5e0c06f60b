/*
 * Keeps the event journal split into named sets. TmEventHub polls the server position, fetches
 * events newer than CurrentElix, numbers them and passes the same TmEvent instances to every set.
 * Each set filters them into TmEventProxy items, tracks which are still unacknowledged locally,
 * and publishes a digest of importance flags plus a tail of at most 10 newest unacked items.
 * Server acknowledgements only set a flag in the hub; the next poll collects still-unacked events
 * from all sets, refreshes them through the API and drops the acked ones from every set's global
 * tracking.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Threads;
using static AppBaseNs.DataServices.TmEventHubDto;
using EventArgs = System.EventArgs;

namespace AppBaseNs.TmServices
{
    // частица журнала событий
    public class TmEventSet : ITmEventSet
    {
        /// <summary>
        /// _itemsSynchronizer guards _items, _unackedList, _unackedTailList and _unackedDigest;
        /// _globalUnackedSynchronizer guards _globalUnacked. RegisterNewEvents takes the global
        /// lock while holding the items lock, so nesting them the other way round could deadlock.
        /// </summary>
        private readonly TmEventHub _owner;
        private readonly IOikDataApi _api;

        private readonly List<TmEventProxy> _items = new List<TmEventProxy>();
        private readonly object _itemsSynchronizer = new object();
        /// <summary>
        /// Items not yet acknowledged in this set, oldest first. It can also hold items already
        /// marked IsLocalAcked, which readers skip.
        /// </summary>
        private readonly List<TmEventProxy> _unackedList = new List<TmEventProxy>();
        private readonly List<TmEventProxy> _unackedTailList = new List<TmEventProxy>();
        /// <summary>
        /// Server-side unacknowledged events, used by the hub to ask the server which ones were
        /// acknowledged elsewhere.
        /// </summary>
        private readonly HashSet<TmEvent> _globalUnacked = new HashSet<TmEvent>();
        private readonly object _globalUnackedSynchronizer = new object();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event TmEventDigestEventHandler UnackedDigestChanged;
        public event TmEventTailListEventHandler UnackedTailListChanged;

        private TmEventImportances _unackedDigest;

        public string Id { get; set; }
        public string Name { get; set; }
        public bool DeleteBan { get; set; }
        public bool AutoAck { get; set; }
        public bool UseSound { get; set; }

        public bool UseFilter { get; set; }
        public TmEventFilter Filter { get; set; }

        public bool IsFilterOn => Filter != null && UseFilter;
        /// <summary>
        /// Local numbering within this set; Clear resets it to 0, so the next item gets 1.
        /// </summary>
        public int NextItemNum { get; private set; }

        public TmEventSet(TmEventHub owner, Set dto)
        {
            _owner = owner;
            _api = owner.Api;
            // A null dto leaves every property at its default.
            if (dto == null)
                return;

            Id = dto.Id;
            Name = dto.Name;
            DeleteBan = dto.DeleteBan;
            AutoAck = dto.AutoAck;
            UseSound = dto.UseSound;
            UseFilter = dto.UseFilter;
            Filter = dto.Filter;
        }

        public void Clear()
        {
            NextItemNum = 0;
            lock (_itemsSynchronizer)
            {
                _items.Clear();
                _unackedList.Clear();
            }
            lock (_globalUnackedSynchronizer)
                _globalUnacked.Clear();
            // Recomputes the digest and tail from the now empty list so subscribers see None and
            // an empty tail.
            ProceedUnackedItems();
        }

        internal void RegisterNewEvents(IEnumerable<TmEvent> events)
        {
            if (events == null)
                return;

            List<TmEventProxy> newItemsList = null;
            foreach (var tmEvent in events)
            {
                // With the filter off or null, every event is accepted.
                if (!IsConform(tmEvent))
                    continue;
                var item = new TmEventProxy(this, tmEvent);
                AddToList(ref newItemsList, item);
            }
            if (newItemsList == null)
                return;

            lock (_itemsSynchronizer)
            {
                foreach (var newItem in newItemsList)
                {
                    // Numbers are assigned under the lock so they follow insertion order in
                    // _items.
                    newItem.LocalNum = ++NextItemNum;
                    _items.Add(newItem);
                    // Added to the unacked list even when already acknowledged;
                    // ProceedUnackedItems skips those by their IsLocalAcked flag.
                    _unackedList.Add(newItem);

                    if (!newItem.Event.IsAcked)
                    {
                        lock (_globalUnackedSynchronizer)
                            _globalUnacked.Add(newItem.Event);
                    }
                }
            }
            ProceedUnackedItems();

            // One Add notification carries the whole batch; it is raised outside the lock.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItemsList);
            OnCollectionChanged(args);
        }

        public void RegisterGlobalAcked(List<TmEvent> ackedEvents)
        {
            lock (_globalUnackedSynchronizer)
            {
                foreach (var ev in ackedEvents)
                    _globalUnacked.Remove(ev);
            }
        }

        internal void CollectGlobalUnackedEvents(HashSet<TmEvent> unackedEvents)
        {
            lock (_globalUnackedSynchronizer)
            {
                // Events whose IsAcked flag was set since the last poll are pruned before the rest
                // are added to the shared set.
                _globalUnacked.RemoveWhere(ev => ev.IsAcked);
                foreach (var unackedEvent in _globalUnacked)
                {
                    if (unackedEvents.Contains(unackedEvent))
                        continue;
                    unackedEvents.Add(unackedEvent);
                }
            }
        }

        public async Task AckItem(TmEventProxy item)
        {
            if (item == null)
                return;

            // For these two types, acknowledging one item acknowledges the tag on the server and
            // every unacked item in this set with the same type and address. If the address does
            // not parse, the tag step is skipped but the related items are still acknowledged.
            if (item.Event.Type == TmEventTypes.Uss || item.Event.Type == TmEventTypes.Prot)
            {
                if (TmAddr.TryParse(item.Event.TmAddrString, out var tmAddr))
                    await _api.AckTag(tmAddr);

                TmEventProxy[] kinItems;
                // A snapshot is taken because await cannot be used inside a lock.
                lock (_itemsSynchronizer)
                    kinItems = _unackedList.Where(it => it.Event.Type == item.Event.Type && it.Event.TmAddrString == item.Event.TmAddrString).ToArray();

                foreach (var kinItem in kinItems)
                    await GlobalAck(kinItem.Event);

                lock (_itemsSynchronizer)
                {
                    foreach (var kinItem in kinItems)
                    {
                        kinItem.IsLocalAcked = true;
                        _unackedList.Remove(kinItem);
                    }
                }
            }
            else
            {
                await GlobalAck(item.Event);
            }
            // The item is marked acknowledged locally even when GlobalAck returned false.
            item.IsLocalAcked = true;
            lock (_itemsSynchronizer)
                _unackedList.Remove(item);
            ProceedUnackedItems();
        }

        public async Task AckAll()
        {
            // Acknowledges all statuses and analogs on the server, then each event that was
            // unacked at snapshot time. Items registered after the snapshot stay unacked.
            await Task.WhenAll(_api.AckAllStatuses(), _api.AckAllAnalogs());

            TmEventProxy[] items;
            lock (_itemsSynchronizer)
                items = _unackedList.ToArray();

            foreach (var tmEventProxy in items)
                await GlobalAck(tmEventProxy.Event);

            lock (_itemsSynchronizer)
            {
                foreach (var tmEventProxy in items)
                {
                    tmEventProxy.IsLocalAcked = true;
                    _unackedList.Remove(tmEventProxy);
                }
            }
            ProceedUnackedItems();
        }

        /// <summary>
        /// Returns false without calling the server when the event is null or its status class
        /// forbids global acknowledgement. A negative class id skips the class check.
        /// </summary>
        public Task<bool> GlobalAck(TmEvent tmEvent)
        {
            if (tmEvent == null)
                return Task.FromResult(false);

            if (tmEvent.TmClassId >= 0 &&
                _owner.Infr.DataContext.TmStatusesClasses.TryGetValue(tmEvent.TmClassId, out var statusClass) &&
                !statusClass.IsGlobalAckAllowed)
            {
                return Task.FromResult(false);
            }

            return _api.AckEvent(tmEvent);
        }

        private bool AlertIfDeleteBan()
        {
            if (!DeleteBan)
                return false;

            _owner.Infr.WindowModalService.Alert("В данном наборе запрещено удалять события");
            return true;
        }

        public bool RemoveItem(TmEventProxy item)
        {
            if (AlertIfDeleteBan())
                return false;
            // Only items already acknowledged locally are removed; RemoveItemCore returns false
            // for others.
            return RemoveItemCore(item, true);
        }
        public void RemoveRange(IEnumerable<TmEventProxy> items)
        {
            if (items == null)
                return;
            if (AlertIfDeleteBan())
                return;

            // Removals are batched into one Remove notification; nothing is raised when no item
            // qualified.
            List<TmEventProxy> removed = null;
            foreach (var item in items)
            {
                if (!RemoveItemCore(item, false))
                    continue;
                {
                    AddToList(ref removed, item);
                }
            }
            if (removed == null)
                return;

            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed);
            OnCollectionChanged(args);
        }

        public void RemoveAllAcked()
        {
            if (AlertIfDeleteBan())
                return;
            IEnumerable<TmEventProxy> acked;
            lock (_itemsSynchronizer)
                acked = _items.Where(it => it.IsLocalAcked).ToArray();
            RemoveRange(acked);
        }

        private bool RemoveItemCore(TmEventProxy item, bool notify)
        {
            if (!item.IsLocalAcked)
                return false;

            lock (_itemsSynchronizer)
            {
                _items.Remove(item);
                _unackedList.Remove(item);
            }
            lock (_globalUnackedSynchronizer)
                _globalUnacked.Remove(item.Event);

            if (notify)
            {
                // Index -1 is passed because the item's position is not tracked.
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, -1);
                OnCollectionChanged(args);
            }
            return true;
        }

        public IList<TmEventProxy> GetItems()
        {
            // Returns a copy, so callers can enumerate it without holding the lock.
            lock (_itemsSynchronizer)
                return _items.ToArray();
        }

        public TmEventImportances GetUnackedDigest()
        {
            lock (_itemsSynchronizer)
                return _unackedDigest;
        }

        public IList<TmEventProxy> GetUnackedTailList()
        {
            lock (_itemsSynchronizer)
                return _unackedTailList.ToArray();
        }

        private void ProceedUnackedItems()
        {
            var digest = TmEventImportances.None;
            List<TmEventProxy> tailList = null;
            lock (_itemsSynchronizer)
            {
                // Walks from newest to oldest and stops after 10 unacked items, so the digest
                // covers only those 10. For example, with 12 unacked items, an Important event
                // among the two oldest does not set the Important flag.
                for (int i = _unackedList.Count - 1; i >= 0; i--)
                {
                    var item = _unackedList[i];
                    if (item.IsLocalAcked)
                        continue;
                    digest |= item.Event.ImportanceAsFlag;
                    AddToList(ref tailList, item);
                    // AddToList created tailList on the first pass, so it is not null here.
                    if (tailList.Count >= 10)
                        break;
                }
            }
            SetUnackedDigest(digest);
            SetUnackedTailList(tailList);
        }
        private void SetUnackedDigest(TmEventImportances value)
        {
            lock (_itemsSynchronizer)
            {
                // No event is raised when the digest is unchanged; the handler is invoked outside
                // the lock.
                if (_unackedDigest == value)
                    return;
                _unackedDigest = value;
            }
            UnackedDigestChanged?.Invoke(this, new EventArgs<TmEventImportances>(value));
        }
        private void SetUnackedTailList(IList<TmEventProxy> value)
        {
            lock (_itemsSynchronizer)
            {
                _unackedTailList.Clear();
                if (value != null)
                    foreach (var item in value)
                        _unackedTailList.Add(item);
            }
            // Raised on every recalculation, with null when there are no unacked items.
            UnackedTailListChanged?.Invoke(this, new EventArgs<IList<TmEventProxy>>(value));
        }

        private bool IsConform(TmEvent ev) { return !IsFilterOn || Filter.IsConform(ev); }

        /// <summary>
        /// Creates the list lazily so callers can test for null to detect "nothing added"; null
        /// items are ignored.
        /// </summary>
        private static void AddToList(ref List<TmEventProxy> list, TmEventProxy item)
        {
            if (item == null)
                return;
            if (list == null)
                list = new List<TmEventProxy>();
            list.Add(item);
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs ea) { CollectionChanged?.Invoke(this, ea); }
    }

    /// <summary>
    /// Polling hub that owns the event sets. It passes UpdateInterval (1000 ms) to the async loop
    /// base, and DoJobAsync runs Update.
    /// </summary>
    public class TmEventHub : AsyncLoopRunner, ITmEventHub
    {
        private const int UpdateInterval = 1000; // 1 sec

        internal IOikDataApi Api { get; }
        private readonly ICommonServerService _serverService;

        public List<TmEventSet> Sets { get; } = new List<TmEventSet>();
        public int NextEventNum { get; private set; }
        public TmEventElix CurrentElix { get; private set; }

        public TmEventSet SoundSet { get; private set; }
        ITmEventSet ITmEventHub.SoundSet => SoundSet;

        /// <summary>
        /// Set by server acknowledgement notifications and consumed by UpdateGlobalAckedIfNeed
        /// during polling.
        /// </summary>
        private readonly SafeBoolean _needUpdateGlobalStates = new SafeBoolean(false);

        public TmEventHub(IInfrastructure infr, IOikDataApi api, ICommonServerService serverService, ExecutionContextType executionContextType = ExecutionContextType.ThreadPool)
            : base("EventHub", infr, executionContextType, UpdateInterval)
        {
            Api = api;
            _serverService = serverService;
        }

        public void ClearConfiguration()
        {
            NextEventNum = 0;
            Sets.Clear();

            SoundSet = null;
        }

        public TmEventSet AddSet(Set dto)
        {
            var eventSet = new TmEventSet(this, dto);
            Sets.Add(eventSet);
            return eventSet;
        }

        /// <summary>
        /// Chooses the first set with UseSound in Sets order. Call it after all AddSet calls,
        /// because the sound service reads SoundSet when it activates.
        /// </summary>
        public void Complete()
        {
            SoundSet = null;
            foreach (var eventSet in Sets)
            {
                if (eventSet.UseSound && SoundSet == null)
                    SoundSet = eventSet;
            }
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Api.TmEventsAcked += OnServerAcked;
            // The position is taken at start, so the first fetch begins from here.
            CurrentElix = await Api.GetCurrentEventsElix();
            await base.StartAsync();
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            Api.TmEventsAcked -= OnServerAcked;
            await base.StopAsync();
        }

        protected override async Task DoJobAsync(CancellationToken stoppingToken)
        {
            await Update();
        }

        public async Task Update()
        {
            // While disconnected nothing is polled, and pending acknowledgement updates wait as
            // well.
            if (!_serverService.IsConnected)
                return;

            var elix = await Api.GetCurrentEventsElix();
            if (elix == null)
            {
                // A null position is reported as an access problem, and this cycle is skipped.
                _serverService.NotifyOfAccessProblem();
                return;
            }

            // New events are fetched only when the server position differs from the stored one.
            if (CurrentElix != elix)
                await FetchNewEvents();

            await UpdateGlobalAckedIfNeed();
        }

        private async Task FetchNewEvents()
        {
            var (events, newElix) = await Api.GetCurrentEvents(CurrentElix);
            // On a null result CurrentElix stays unchanged, so the next cycle retries from the
            // same position.
            if (events == null)
                return;
            // Hub-wide numbering; every set receives the same TmEvent instances.
            foreach (var tmEvent in events)
                tmEvent.Num = ++NextEventNum;
            foreach (var eventSet in Sets)
                eventSet.RegisterNewEvents(events);
            if (CurrentElix != newElix)
                CurrentElix = newElix;
        }

        private void OnServerAckedXxx(object s, EventArgs ea)
        {
            var task = SynchronizationContextSwitcher.NoContext(async () => await UpdateGlobalAcked());
        }

        private void OnServerAcked(object s, EventArgs ea)
        {
            // Only sets a flag, so the actual update runs inside the polling loop.
            _needUpdateGlobalStates.SetTrue();
        }

        public async Task UpdateGlobalAckedIfNeed()
        {
            if (!_needUpdateGlobalStates.Value)
                return;
            // The update runs only when SetFalse reports true, so two overlapping calls do not
            // both update.
            var needUpdate = _needUpdateGlobalStates.SetFalse();
            if (needUpdate)
                await UpdateGlobalAcked();
        }

        public async Task UpdateGlobalAcked()
        {
            var unackedEvents = new HashSet<TmEvent>();
            // The HashSet merges events shared by several sets, so each event is sent once.
            foreach (var eventSet in Sets)
                eventSet.CollectGlobalUnackedEvents(unackedEvents);
            if (unackedEvents.Count == 0)
                return;

            // IsAcked is read after this call, so only events whose flag it has set count as
            // acknowledged.
            await Api.UpdateAckedEventsIfAny(unackedEvents.ToList());
            var ackedEvents = unackedEvents.Where(ev => ev.IsAcked).ToList();
            if (ackedEvents.Count == 0)
                return;

            foreach (var eventSet in Sets)
                eventSet.RegisterGlobalAcked(ackedEvents);
        }

        IReadOnlyCollection<TmEventSet> ITmEventHub.GetSets()
        {
            return Sets.AsReadOnly();
        }

        ITmEventSet ITmEventHub.FindSet(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            // Matching ignores case using the invariant culture; null or empty ids and unmatched
            // ids give null, and the first match wins.
            return Sets.FirstOrDefault(it => id.Equals(it.Id, StringComparison.InvariantCultureIgnoreCase));
        }

        public IList<VarKeyPresentation> GetSetsAsVarKeys()
        {
            return Sets.Select(eventSet => new VarKeyPresentation(new VarKey(eventSet.Id), eventSet.Name)).ToList();
        }
    }
}
