/*
 * A map document view model that shows map entities in a virtualized visualization layer and keeps
 * their telemetry and positions current. When polling first starts it launches a MapItemsReader
 * with itself as context, and SetEntities then stores the entities, shares one TmTag per address
 * and asks the layer to query its virtual source again. Each layer request is answered on the
 * calling thread by filtering atoms by region and zoom range. A background PollHelper waits until
 * entities are loaded and a layer is known. It then refreshes tag values, activates widgets of the
 * items the layer currently holds and moves movable points on the UI thread. It works from a
 * lock-guarded snapshot of the layer items that is dropped whenever those items change.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.Threads;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Misc;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using Tin.Core;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    [RegularDocument(
        FactoryId = FactoryIds.MapVzDocument,
        DocumentType = typeof(IMapVzDocument),
        DocId = 1,
        FactoryName = "Карта (Virtualization)",
        IconKey = "|TabMap")]
    [ViewType(typeof(MapVzView))]
    [Export(typeof(IMapVzDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapVzViewModel : Document, IMapVzDocument, IMapItemsVirtualizationSource, IMapItemsReaderContext
    {
        private readonly IShell _shell;
        private readonly IOikDataApi _api;

        /// <summary>
        /// Null until the reader delivers entities; both the item request handler and the poll
        /// thread read it.
        /// </summary>
        private List<MapEntity> _entities;
        /// <summary>
        /// Set once SetEntities runs, even with a null list; PollHelper does nothing until then.
        /// </summary>
        private bool _entitiesLoaded;
        /// <summary>
        /// Holds one tag per distinct TmAddr across all tag slots, built in SetEntities; stays null
        /// when no entities were delivered.
        /// </summary>
        private TmTag[] _tmTags;

        private readonly IPollHelper _pollHelper;

        private int _minZoomLevel = 9;
        private int _maxZoomLevel = 18;
        private int _zoomLevel = 12;
        private Location _centerLocation;

        private IMapVzDocumentView _view;

        /// <summary>
        /// Held weakly so this view model does not keep the layer alive; GetLayer yields null once
        /// it has been collected.
        /// </summary>
        private WeakReference _layer; // VisualizationLayer

        /// <summary>
        /// Guards _currentItemList, which the poll thread reads and the layer's dispatcher thread
        /// writes.
        /// </summary>
        private readonly object _currentItemListSynchronizer = new object();
        /// <summary>
        /// Snapshot of the layer's items; null means stale, and TryResolveCurrentItemList rebuilds
        /// it on demand.
        /// </summary>
        private List<object> _currentItemList;
        private bool _firstRequest = true;

        [ImportingConstructor]
        public MapVzViewModel(IShell shell, IOikDataApi api)
        {
            _shell = shell;
            _api = api;
            DisplayName = "Карта (Vz)";
            _pollHelper = new PollHelper(this);
            EntityCustomization = new MapEntity.CustomizationImpl(false);
        }

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenFirstTime;

        public MapEntity.ICustomization EntityCustomization { get; }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(MapVzView));
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnViewAttached(object view, object context)
        {
            // An instance accepts only one view; attaching a second, different view throws.
            if (_view != null && view != _view) throw new SystemException("ERROR");
            _view = view as IMapVzDocumentView;
            // A view that does not implement IMapVzDocumentView becomes null on the line above and
            // throws here.
            ArgumentNullException.ThrowIfNull(_view, "IMapDocumentView");
            return;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view.OnModelLoaded(this);
        }

        public override object GetView(object context = null)
        {
            // Returns the attached view when there is one and only otherwise falls back to the
            // base lookup.
            return _view ?? base.GetView(context);
        }

        protected override bool CanChangeSameDocId() { return false; }

        /// <summary>
        /// Rejects a null id or the current id, then loads the target map's settings and applies
        /// its center and zoom values before agreeing to the change. A center with either
        /// coordinate NaN becomes Location.Empty.
        /// </summary>
        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            if (VarKey.IsNull(newId)) return false;
            if (VarKey.Equals(newId, DocId)) return false;
            int newIdInt = (int)newId.UInt32Value;
            MapDto map = await InitialModule.Instance.DataContext.GetOrInitializeMapAsync(newIdInt);
            Location loc = !double.IsNaN(map.CenterLatitude) && !double.IsNaN(map.CenterLongitude)
                ? new Location(map.CenterLatitude, map.CenterLongitude)
                : Location.Empty;

            CenterLocation = loc;
            ZoomLevel = map.Zoom;
            MinZoomLevel = map.ZoomMin;
            MaxZoomLevel = map.ZoomMax;

            return true;
        }

        protected override Task LoadContentAsync(VarKey newId, object documentContext)
        {
            return Task.CompletedTask;
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            if (isFirst)
            {
                //  загрузить первоначальный список объектов - непосредственно после первоначального отображения карты
                LoadEntitiesAsync();
            }
            _pollHelper.Activate(false);
        }

        /// <summary>
        /// Stops the poller and marks the item snapshot stale. It then passes the deactivation,
        /// with isLast forwarded, to every widget atom whose widget implements IDeactivate.
        /// </summary>
        protected override void OnPollingDeactivated(bool isLast)
        {
            _pollHelper.Deactivate(isLast, false);
            ResetCurrentItemList();

            if (_entities == null) return;
            foreach (MapEntity entity in _entities)
            {
                foreach (MapAtom atom in entity.Atoms)
                {
                    if (atom is MapWidgetAtom widgetAtom)
                    {
                        if (widgetAtom.Widget is IDeactivate activateWidget)
                        {
                            activateWidget.Deactivate(isLast);
                        }
                    }
                }
            }
        }

        #region MapEntities

        /// <summary>
        /// The reader gets this instance as its context and its task is not awaited; the loaded
        /// entities come back through SetEntities.
        /// </summary>
        private void LoadEntitiesAsync()
        {
            MapItemsReader reader = new MapItemsReader(this);
            reader.ReadAsync();
        }

        #region IMapItemsReaderContext Members

        bool IMapItemsReaderContext.IsDataForEdit => false;

        bool IMapItemsReaderContext.IsIncludeSharedItems => true;

        /// <summary>
        /// A null DocId falls back to map 1.
        /// </summary>
        public int MapId => VarKey.IsNull(DocId) ? 1 : (int)DocId.UInt32Value;

        void IMapItemsReaderContext.SetEntities(List<MapEntity> entities)
        {
            _entities = entities;
            if (entities != null)
            {
                // Keyed by address so that slots sharing an address share one tag object: two
                // slots with the same TmAddr get the same TmTag, and _tmTags holds it once.
                var tagsDict = new Dictionary<TmAddr, TmTag>();
                foreach (MapEntity entity in entities)
                {
                    if (entity.TagSlots != null)
                    {
                        foreach (TagSlot slot in entity.TagSlots)
                        {
                            if (!tagsDict.TryGetValue(slot.TmAddr, out TmTag tag))
                            {
                                tag = TmTag.Create(slot.TmAddr);
                                // When no tag can be created for an address, the slot keeps its
                                // current TmTag and nothing is cached, so a later slot with that
                                // address tries again.
                                if (tag == null) continue;
                                tagsDict.Add(slot.TmAddr, tag);
                            }
                            slot.TmTag = tag;
                        }
                    }
                }

                _tmTags = tagsDict.Values.ToArray();
            }
            _entitiesLoaded = true;

            //  using _layer.RefreshVirtualSource()
            VisualizationLayer? layer = GetLayer();
            // Queued on the layer's own dispatcher; the refresh makes the layer request its items
            // again now that entities exist. Nothing happens if no layer has been wired yet.
            layer?.Dispatcher.BeginInvoke(new Action(() => { layer.RefreshVirtualSource(); }));
        }

        #endregion IMapItemsReaderContext Members

        #endregion MapEntities

        #region Zoom, Location members

        public int MinZoomLevel
        {
            get { return _minZoomLevel; }
            set { this.SetPropertyValue(ref _minZoomLevel, value); }
        }

        public int MaxZoomLevel
        {
            get { return _maxZoomLevel; }
            set { this.SetPropertyValue(ref _maxZoomLevel, value); }
        }

        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set { this.SetPropertyValue(ref _zoomLevel, value); }
        }

        public void ZoomIn()
        {
            // Not clamped here: the new value is not checked against MinZoomLevel or MaxZoomLevel.
            ZoomLevel = ZoomLevel + 1;
        }

        public void ZoomOut()
        {
            ZoomLevel = ZoomLevel - 1;
        }

        public Location CenterLocation
        {
            get { return _centerLocation; }
            set { this.SetPropertyValue(ref _centerLocation, value); }
        }

        public void ShowDocument(MapEntity entity)
        {
            if (entity == null) return;
            if (VarKey.IsNull(entity.ShowDocDescriptor?.FactoryId)) return;
            // With the alternative modifier on, a workspace holder is looked up and passed along;
            // otherwise null is passed.
            IWorkspaceHolder? whcReq = _shell.IsAlternativeModifierOn() ? TryGetWorkspaceHolder() : null;
            _shell.ShowDocument(entity.ShowDocDescriptor, whcReq);
        }

        public void ShowDocument2(MapAtom atom)
        {
            ShowDocument(atom?.Owner);
        }

        #endregion

        #region Map items

        /// <summary>Gets or sets optional Resolution value for item detecting (virtualization mode). SCALE*</summary>
        public double Resolution { get; set; } = 0.0;
        public bool UseBitmapCache => true;

        private VisualizationLayer? GetLayer()
        {
            if (_layer == null) return null;
            if (!_layer.IsAlive) return null;
            return _layer.Target as VisualizationLayer;
        }

        /// <summary>
        /// The first request supplies the layer to wire. _firstRequest is cleared even when that
        /// layer is null, and in that case no later request wires one.
        /// </summary>
        void IMapItemsVirtualizationSource.MapItemsRequest(object sender, MapItemsRequestEventArgs eventArgs)
        {
            if (_firstRequest)
            {
                WireLayer(eventArgs.Layer);
                _firstRequest = false;
            }

            QueryItemsThread(eventArgs);
        }

        /// <summary>
        /// Stores the layer weakly and subscribes to property changes of its Items, so any change
        /// drops the cached snapshot and the poll thread clones it again.
        /// </summary>
        private void WireLayer(VisualizationLayer? layer)
        {
            if (layer == null) return;
            _layer = new WeakReference(layer);
            ((INotifyPropertyChanged)layer.Items).PropertyChanged += (s, args) => { ResetCurrentItemList(); };
        }

        /// <summary>
        /// Completes the request on the calling thread with every atom that passes the filters.
        /// Returns without completing the request while entities are not loaded.
        /// </summary>
        private void QueryItemsThread(object state)
        {
            if (_entities == null) return;

            var args = (MapItemsRequestEventArgs)state;
            var itemList = new List<object>();

            foreach (MapEntity entity in _entities)
            {
                // Only fixed point entities are tested against the region, and a fixed point with
                // an empty location is skipped. Movable points and other entity kinds pass
                // whatever their location.
                if (entity is MapPointEntity pointEntity && !pointEntity.IsMovable)
                {
                    if (pointEntity.Location.IsEmpty) continue;
                    if (!args.Region.Contains(pointEntity.Location)) continue;
                }

                foreach (MapAtom atom in entity.Atoms)
                {
                    // An atom with an empty zoom range is always included. Otherwise its range
                    // must overlap the requested one: an atom with range 5..10 is skipped for a
                    // request of 12..14 because 10 < 12.
                    if (!atom.ZoomRange.IsEmpty)
                    {
                        if (atom.ZoomRange.Max < args.MinZoom) continue;
                        if (atom.ZoomRange.Min > args.MaxZoom) continue;
                    }
                    itemList.Add(atom);
                    atom.OnItemsRequest();
                }
            }

            //  process result
            args.CompleteItemsRequest(itemList);
        }

        /// <summary>
        /// Decides from geographic bounds whether a shape is worth showing. A null shape is
        /// rejected, and empty bounds pass only when resolution is negative. Otherwise the shape
        /// must intersect rect and be larger than resolution once scaled.
        /// </summary>
        private static bool ShapeShouldBeAdded(LocationRect rect, MapShapeData mapShapeData, double minZoom,
            double resolution)
        {
            if (mapShapeData == null)
            {
                return false;
            }

            if (mapShapeData.GeoBounds.IsEmpty && resolution < 0)
            {
                return true;
            }

            if (!rect.Intersect(mapShapeData.GeoBounds))
            {
                return false;
            }

            double w = mapShapeData.GeoBounds.GeoSize.Width;
            double h = mapShapeData.GeoBounds.GeoSize.Height;
            // When one side is zero the size is the larger side; otherwise it is the diagonal, so
            // w=3, h=4 gives 5.
            double size = Math.Abs(w) < double.Epsilon || Math.Abs(h) < double.Epsilon
                ? Math.Max(w, h)
                : Math.Sqrt(w * w + h * h);
            // The size is scaled by 2^minZoom*256/360. With size 5 and minZoom 1 that is 5*512/360
            // ≈ 7.11, so any resolution of 7.11 or more rejects the shape.
            if (size * ((Math.Pow(2, minZoom) * 256.0) / 360.0) <= resolution)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the cached snapshot or builds one through the layer's dispatcher. The lock is
        /// released before Invoke because CloneCurrentItemList takes the same lock on the
        /// dispatcher thread, and holding it across that blocking call would deadlock. With no live
        /// layer and no cache the result is null.
        /// </summary>
        private List<object> TryResolveCurrentItemList()
        {
            lock (_currentItemListSynchronizer)
            {
                if (_currentItemList != null) return _currentItemList;
            }

            //  Resolve from main thread
            GetLayer()?.Dispatcher.Invoke(CloneCurrentItemList);
            lock (_currentItemListSynchronizer)
            {
                return _currentItemList;
            }
        }

        /// <summary>
        /// Runs on the layer's dispatcher. It always stores a new list, so PollHelper sees a
        /// changed reference even when the items are the same.
        /// </summary>
        private void CloneCurrentItemList()
        {
            var itemList = new List<object>();
            foreach (object item in GetLayer().Items)
            {
                itemList.Add(item);
            }
            lock (_currentItemListSynchronizer)
            {
                _currentItemList = itemList;
            }
        }
        private void ResetCurrentItemList()
        {
            lock (_currentItemListSynchronizer)
            {
                _currentItemList = null;
            }
        }

        /// <summary>
        /// Background poller bound to the view model; its iterations read the owner's private state
        /// directly.
        /// </summary>
        private class PollHelper : ThreadPollHelper<MapVzViewModel>
        {
            private readonly HashSet<MapPointEntity> _movableEntityList = new HashSet<MapPointEntity>();
            /// <summary>
            /// The last snapshot processed; compared by reference to detect a new one.
            /// </summary>
            private List<object> _currentItemList;
            private DateTime _dt = DateTime.MinValue;

            private TmTag[] _tmTags;
            private List<TmStatus> _tmStatuses;
            private List<TmAnalog> _tmAnalogs;
            /// <summary>
            /// Set before the setup work, so the tag split and property load run only once, even
            /// when there are no tags.
            /// </summary>
            private bool _setupDone;
            private bool _done2;

            public PollHelper(MapVzViewModel owner) : base(owner, owner.Infrastructure, "MapPoll", 1000)
            {
            }

            protected override void MainIteration(object executorIdentity)
            {
                // Nothing to do until entities are loaded and a layer is alive.
                if (!Owner._entitiesLoaded) return;
                var layer = Owner.GetLayer();
                if (layer == null) return;

                if (!_setupDone)
                {
                    _setupDone = true;
                    if (Owner._tmTags is { Length: > 0 } tmTags)
                    {
                        _tmStatuses = new List<TmStatus>();
                        _tmAnalogs = new List<TmAnalog>();

                        foreach (TmTag tag in tmTags)
                        {
                            if (tag is TmStatus s)
                            {
                                _tmStatuses.Add(s);
                            }
                            else if (tag is TmAnalog a)
                            {
                                _tmAnalogs.Add(a);
                            }
                        }
                        // Empty lists become null so that the update step skips that kind of tag.
                        if (_tmAnalogs.Count == 0) _tmAnalogs = null;
                        if (_tmStatuses.Count == 0) _tmStatuses = null;
                        _tmTags = tmTags;
                        // Blocks the poll thread until tag properties and class data are loaded.
                        Task task1 = Owner._api.UpdateTagsPropertiesAndClassData(_tmTags);
                        Task.WaitAll(task1);
                    }
                }

                // Stop checks between the blocking steps let a stopping executor leave early.
                if (IsExecutorNeedStop(executorIdentity)) return;
                if (_tmTags != null)
                {
                    // Statuses and analogs refresh concurrently, and both finish before the items
                    // are processed. When setup found no tags, _tmTags stays null and this step is
                    // skipped.
                    Task task1 = _tmStatuses != null
                        ? Owner._api.UpdateStatuses(_tmStatuses)
                        : Task.CompletedTask;
                    Task task2 = _tmAnalogs != null
                        ? Owner._api.UpdateAnalogs(_tmAnalogs)
                        : Task.CompletedTask;
                    Task.WaitAll(task1, task2);
                }

                if (IsExecutorNeedStop(executorIdentity)) return;
                ProceedCurrentItemList(Owner.TryResolveCurrentItemList(), executorIdentity);
            }

            /// <summary>
            /// Only a new snapshot reference rebuilds the movable set and activates widgets, and a
            /// null snapshot empties the set. On every call the tracked movable points update their
            /// location on the UI thread.
            /// </summary>
            private void ProceedCurrentItemList(List<object> currentItemList, object executorIdentity)
            {
                if (_currentItemList != currentItemList)
                {
                    List<IActivate> activatelist = null;

                    _movableEntityList.Clear();
                    _currentItemList = currentItemList;
                    _currentItemList?.ForEach(item =>
                    {
                        MapAtom atom = MapUtil.MapItemToAtom(item);
                        if (atom == null) return;
                        MapEntity mapEntity = atom.Owner;
                        if (atom is MapWidgetAtom atomWidget)
                        {
                            AddToList(ref activatelist, atomWidget.Widget);
                        }
                        // Only movable entities that are MapPointEntity are tracked, and the set
                        // keeps each once.
                        if (mapEntity.IsMovable)
                        {
                            if (!_movableEntityList.Contains(mapEntity))
                            {
                                if (mapEntity is MapPointEntity pointEntity)
                                {
                                    _movableEntityList.Add(pointEntity);
                                }
                            }
                        }
                    });
                    if (activatelist != null)
                    {

                        Execute.OnUIThread(() =>
                        {
                            // Checked again on the UI thread, since the executor may have been
                            // stopped before this callback ran.
                            if (IsExecutorNeedStop(executorIdentity)) return;
                            foreach (IActivate activate in activatelist) activate.Activate();
                        });
                    }
                }

                if (_movableEntityList.Count > 0)
                {
                    Execute.OnUIThread(() =>
                    {
                        foreach (MapPointEntity item in _movableEntityList)
                        {
                            if (IsExecutorNeedStop(executorIdentity)) return;
                            item.UpdateMovableLocation();
                        }
                    });
                }
            }

            /// <summary>
            /// Creates the list lazily and ignores null items.
            /// </summary>
            private void AddToList(ref List<IActivate> list, IActivate item)
            {
                if (item == null) return;
                if (list == null)
                {
                    list = new List<IActivate>();
                }
                list.Add(item);
            }
        }

        #endregion Map items
    }
}
