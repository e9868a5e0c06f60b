/*
 * Shows a map document: it loads a map definition and its tile source, places the map's entities
 * on a visualization layer and keeps their telemetry and positions current by polling.
 * CanChangeDocIdAsync must run first, because it sets _mapSourceDto, the zoom range and the center
 * that the polling and settings code rely on. On the first polling activation the tile provider is
 * handed to the view and MapItemsReader starts reading entities. Its callback SetEntities gives
 * tag slots shared TmTag objects and then builds MapItems on the UI thread. The nested PollHelper
 * waits for that flag, does a one-time setup, then refreshes tag values and moving points each
 * iteration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.Threads;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Data;
using Tin.Core;
using Location = Telerik.Windows.Controls.Map.Location;


namespace Belbeno.Oik.Modules.Map.Documents.Map
{
	[ViewType(typeof(MapView))]
	[Export(typeof(IMapDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class MapViewModel : Document, IMapDocument, IMapItemsReaderContext, IMapSettingsAware
	{

		private readonly IPollHelper _pollHelper;
		private readonly IShell _shell;
		private readonly IOikDataApi _api;
		/// <summary>
		/// Source resolved for the current map id; OnPollingActivated throws while it is still
		/// null.
		/// </summary>
		private MapSourceDto _mapSourceDto;
		/// <summary>
		/// Source the tile provider was built from; later activations compare against it.
		/// </summary>
		private MapSourceDto _activatedMapSourceDto;
		private List<MapEntity> _entities;
		/// <summary>
		/// Set on the UI thread after MapItems is filled; the poll loop skips every iteration until
		/// it is true.
		/// </summary>
		private bool _entitiesLoaded;

		/// <summary>
		/// One TmTag per distinct address, built in SetEntities and read once by the poll setup.
		/// </summary>
		private TmTag[] _tmTags;
		private int _minZoomLevel = 9;
		private int _maxZoomLevel = 18;
		private int _zoomLevel = 12;
		private Location _centerLocation;
		private IMapDocumentView _view;
		/// <summary>
		/// Entity recorded by SetClickCandidate and consumed by the next OnMapClick.
		/// </summary>
		private MapEntity _clickCandidate;

		public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnViewAttaching;

		public override Type SerializableContextType => typeof(MapContext);

		public MapEntity.ICustomization EntityCustomization { get; }

		public int MinZoomLevel
		{
			get => _minZoomLevel;
			set => this.SetPropertyValue(ref _minZoomLevel, value);
		}

		public int MaxZoomLevel
		{
			get => _maxZoomLevel;
			set => this.SetPropertyValue(ref _maxZoomLevel, value);
		}

		public int ZoomLevel
		{
			get => _zoomLevel;
			set => this.SetPropertyValue(ref _zoomLevel, value);
		}

		public Location CenterLocation
		{
			get => _centerLocation;
			set => this.SetPropertyValue(ref _centerLocation, value);
		}

		public List<object> MapItems { get; private set; } = null;

		/// <summary>
		/// Zero when no document id is assigned, otherwise the id's unsigned value cast to int.
		/// </summary>
		public int MapId => VarKey.IsNull(DocId) ? 0 : (int)DocId.UInt32Value;

		bool IMapItemsReaderContext.IsDataForEdit => false;

		bool IMapItemsReaderContext.IsIncludeSharedItems => true;

		[ImportingConstructor]
		public MapViewModel(IShell shell, IOikDataApi api)
		{
			_shell = shell;
			_api = api;
			this.DisplayName = "Карта (устаревш.)";
			// The helper keeps a reference back to this model and reads its entities, tags, layer
			// and API.
			_pollHelper = new PollHelper(this);
			this.EntityCustomization = new MapEntity.CustomizationImpl(isDesignMode: false);
		}

		protected override void OnBaseCreated()
		{
			base.OnBaseCreated();
			base.OverrideViewType(typeof(MapView));
		}
		protected override ICustomTools CreateToolsForExportToWorkspaceBar()
			=> new Tools(this);

		private VisualizationLayer GetLayer()
		{
			return _view?.VisualizationLayer;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
		}
		protected override void OnViewAttached(object view, object context)
		{
			// Only one view may be bound: re-attaching the same view passes, a different one
			// throws.
			if (_view != null && view != _view)
				throw new SystemException("ERROR");
			// A view that does not implement IMapDocumentView leaves _view null and the next line
			// throws.
			_view = view as IMapDocumentView;
			ArgumentNullException.ThrowIfNull(_view, nameof(IMapDocumentView));
		}
		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			_view.OnModelLoaded(this);
		}

		public override object GetView(object context = null)
		{
			// Returning the attached view makes repeated requests reuse the same control instead
			// of creating a new one.
			return _view ?? base.GetView(context);
		}

		protected override object CreateSerializationDocumentContext()
		{
			return GetMapSettings();
		}

		public MapContext GetMapSettings()
		{
			// Only center and zoom are saved; the zoom range comes from the map definition again
			// on load.
			return new MapContext()
			{
				CenterLatitude = CenterLocation.Latitude,
				CenterLongitude = CenterLocation.Longitude,
				Zoom = ZoomLevel
			};
		}

		public override bool UseCustomization => true;
		public override bool CustomizationImplementationIsSync => true;
		public override bool CustomizationInCurrentThread => true;
		protected override void CustomizeImpl(
			bool inLoading,
			DocumentCustomizationPoint point,
			VarKey docId,
			object documentContext)
		{
			if (documentContext is MapContext ctx)
				ApplySettings(ctx);
		}

		protected override bool CanChangeSameDocId() => false;

		/// <summary>
		/// Rejects a null id or the current id, so the map is only loaded when the document
		/// actually switches maps.
		/// </summary>
		protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
		{
			if (VarKey.IsNull(newId))
				return false;

			if (VarKey.Equals(newId, DocId)) return false;

			int newDocId = (int)newId.UInt32Value;
			MapDto map = await InitialModule.Instance.DataContext.GetOrInitializeMapAsync(newDocId);
			// The map definition gives the source id, which is resolved to the tile source later
			// used by OnPollingActivated.
			_mapSourceDto = InitialModule.Instance.DataContext.TryGetMapSource(map.SourceId);

			// Bounds are set from the map before ApplySettings so that a saved zoom is clamped to
			// this map's range.
			this.MinZoomLevel = map.ZoomMin;
			this.MaxZoomLevel = map.ZoomMax;
			this.ZoomLevel = map.Zoom;
			this.CenterLocation = new Location(map.CenterLatitude, map.CenterLongitude);

			// A null or non-MapContext context keeps the map's own zoom and center, subject to the
			// same clamping.
			ApplySettings(documentContext as MapContext);
			return true;
		}

		/// <summary>
		/// Overlays saved settings on the current view state: a NaN or infinite saved coordinate
		/// keeps the current value, and a still-invalid one becomes 0. Zoom is clamped to the
		/// range, e.g. min 9, max 18, saved 20 gives 18; saved 5 gives 9.
		/// </summary>
		private void ApplySettings(MapContext context)
		{
			int zoom = this.ZoomLevel;
			double lat = this.CenterLocation.Latitude;
			double lon = this.CenterLocation.Longitude;

			if (context != null)
			{
				zoom = context.Zoom;
				if (!double.IsNaN(context.CenterLatitude) && !double.IsInfinity(context.CenterLatitude))
					lat = context.CenterLatitude;
				if (!double.IsNaN(context.CenterLongitude) && !double.IsInfinity(context.CenterLongitude))
					lon = context.CenterLongitude;
			}

			if (zoom < MinZoomLevel)
				zoom = MinZoomLevel;

			if (zoom > MaxZoomLevel)
				zoom = MaxZoomLevel;

			if (double.IsNaN(lat) || double.IsInfinity(lat))
				lat = 0;

			if (double.IsNaN(lon) || double.IsInfinity(lon))
				lon = 0;


			this.ZoomLevel = zoom;
			this.CenterLocation = new Location(lat, lon);
		}

		protected override Task LoadContentAsync(VarKey newId, object documentContext)
		{
			return Task.CompletedTask;
		}

		protected override void OnPollingActivated(bool isFirst)
		{
			// Polling cannot start before CanChangeDocIdAsync has resolved a map source.
			if (_mapSourceDto == null)
				throw new BelbenoException("ERROR");
			if (isFirst)
			{
				_activatedMapSourceDto = _mapSourceDto;
				// The tile source is created with a fixed maximum zoom of 18, independent of
				// MaxZoomLevel.
				MapSource ms = new MapSource(_mapSourceDto.SourceId, _mapSourceDto.TileUrlFormat, maxZoomLevel: 18);
				MapProvider provider = new MapProvider();
				provider.AddSource(ms);
				_view.SetMapProvider(provider);
				// Starts reading entities without awaiting; the result arrives through
				// SetEntities.
				LoadEntitiesAsync();
			}
			else if (_activatedMapSourceDto.SourceId != _mapSourceDto.SourceId)
				throw new NotImplementedException();
			// Activation is requested without waiting for the poll thread to start.
			_pollHelper.Activate(waitStart: false);
		}

		protected override void OnPollingDeactivated(bool isLast)
		{
			_pollHelper.Deactivate(isLast, waitStop: false);
			if (_entities == null)
				return;
			// Widgets are only deactivated on the last deactivation; intermediate ones leave them
			// running.
			if (!isLast)
				return;
			foreach (MapEntity entity in _entities)
			{
				if (entity.Atoms == null)
					continue;
				foreach (MapAtom atom in entity.Atoms)
				{
					if (atom is MapWidgetAtom widgetAtom)
						((IDeactivate)widgetAtom.Widget)?.Deactivate(isLast);
				}
			}
		}

		private void LoadEntitiesAsync()
		{
			MapItemsReader rd = new MapItemsReader(this);
			rd.ReadAsync();
		}

		/// <summary>
		/// Called by MapItemsReader with the loaded entities. Tag slots with the same address share
		/// one TmTag, so three slots on two addresses yield two tags, each polled once. A slot
		/// whose address TmTag.Create cannot turn into a tag is left without a tag. A null list
		/// leaves _tmTags unchanged.
		/// </summary>
		void IMapItemsReaderContext.SetEntities(List<MapEntity> entities)
		{
			_entities = entities;
			if (entities != null)
			{
				Dictionary<TmAddr, TmTag> dic = new Dictionary<TmAddr, TmTag>();
				foreach (MapEntity entity in entities)
				{
					if (entity.TagSlots != null)
					{
						foreach (TagSlot tagSlot in entity.TagSlots)
						{
							if (!dic.TryGetValue(tagSlot.TmAddr, out TmTag tag))
							{
								tag = TmTag.Create(tagSlot.TmAddr);
								if (tag == null)
									continue;
								dic.Add(tagSlot.TmAddr, tag);
							}
							tagSlot.TmTag = tag;
						}
					}
				}
				_tmTags = dic.Values.ToArray();
			}
			// Item building touches bindable state, so it is queued to the UI thread.
			Execute.BeginOnUIThread(OnDataLoaded);
		}
		private void OnDataLoaded()
		{
			List<object> mapItems = new List<object>();
			if (_entities != null)
			{
				foreach (MapEntity entity in _entities)
				{
					AddToMapItems(mapItems, entity);
				}
			}
			MapItems = mapItems;
			// The flag is set only after MapItems is assigned, so the poll setup sees the full
			// list.
			_entitiesLoaded = true;
			NotifyOfPropertyChange(nameof(MapItems));
			// Needs an attached view; _view is dereferenced without a check.
			RedrawItems();
		}

		/// <summary>
		/// Adds every atom of the entity, then for a shape either the shape itself when it is a
		/// wrapper model, or its ShapeData when present.
		/// </summary>
		private static void AddToMapItems(List<object> mapItems, MapEntity entity)
		{
			if (entity.Atoms != null)
			{
				foreach (MapAtom atom in entity.Atoms)
				{
					mapItems.Add(atom);
				}
			}
			if (entity is MapShapeEntity shape)
			{
				if (shape.IsModelForWrapper)
				{
					mapItems.Add(shape);
					return;
				}
				{
					if (shape.ShapeData != null)
						mapItems.Add(shape.ShapeData);
				}
			}
		}

		public void RedrawItems()
		{
			_view.VisualizationLayer.UpdateLayout();
			_view.VisualizationLayer.ResetItems(false);
		}

		public void ZoomIn()
		{
			// ZoomIn and ZoomOut do not clamp; only ApplySettings enforces MinZoomLevel and
			// MaxZoomLevel.
			this.ZoomLevel++;
		}

		public void ZoomOut()
		{
			this.ZoomLevel--;
		}

		public void SetClickCandidate(MapEntity entity) => _clickCandidate = entity;

		/// <summary>
		/// A click opens a document only when an entity was marked as candidate beforehand; the
		/// candidate is cleared so each mark is used by one click at most.
		/// </summary>
		public void OnMapClick(Location location)
		{
			if (_clickCandidate == null)
				return;

			MapEntity candidate = _clickCandidate;

			_clickCandidate = null;
			if (VarKey.IsNull(candidate.ShowDocDescriptor?.FactoryId))
				return;
			// With the alternative modifier held, the document is opened in this document's
			// workspace holder; otherwise no owner is passed.
			IWorkspaceHolder owner = _shell.IsAlternativeModifierOn()
				? TryGetWorkspaceHolder()
				: null;
			_shell.ShowDocument(candidate.ShowDocDescriptor, owner, false);
		}

		public void OnEntityDoubleClick(MapEntity entity)
		{
		}

		/// <summary>
		/// Background poller that binds tags and widgets once, then refreshes telemetry and moving
		/// point positions on each iteration.
		/// </summary>
		private class PollHelper : ThreadPollHelper<MapViewModel>
		{

			private TmTag[] _tmTags;
			private List<TmStatus> _tmStatuses;
			private List<TmAnalog> _tmAnalogs;

			/// <summary>
			/// Runs under the owner's infrastructure with the name "MapPoll" and the value 1000.
			/// </summary>
			public PollHelper(MapViewModel owner)
				: base(owner, owner.Infrastructure, "MapPoll", 1000)
			{
			}

			protected override void OnDeactivate(bool dispose)
			{
			}

			/// <summary>
			/// Point entities with IsMovable set, filled during setup and moved on the UI thread
			/// each iteration.
			/// </summary>
			private readonly HashSet<MapPointEntity> _movableEntityList = new HashSet<MapPointEntity>();
			private DateTime _dt;
			private bool _setupDone;
			private bool _done2;

			protected override void MainIteration(object executorIdentity)
			{
				// Waits until entities are loaded and a view with a layer is attached.
				if (!Owner._entitiesLoaded)
					return;
				if (Owner.GetLayer() == null)
					return;
				if (!_setupDone)
				{
					// Set first so the setup block runs only once per helper.
					_setupDone = true;
					TmTag[] tagArr = Owner._tmTags;
					if (tagArr != null && tagArr.Length > 0)
					{
						_tmStatuses = new List<TmStatus>();
						_tmAnalogs = new List<TmAnalog>();
						foreach (TmTag tag in tagArr)
						{
							if (tag is TmStatus statusTag)
							{
								_tmStatuses.Add(statusTag);
								continue;
							}
							if (tag is TmAnalog analogTag)
							{
								_tmAnalogs.Add(analogTag);
								continue;
							}
						}
						// Empty lists become null so the calls below and the refresh step skip
						// that kind of tag.
						if (_tmAnalogs.Count == 0)
							_tmAnalogs = null;
						if (_tmStatuses.Count == 0)
							_tmStatuses = null;
						// _tmTags stays null when there are no tags, which turns off the
						// per-iteration refresh.
						_tmTags = tagArr;
						// Properties and class data for both tag kinds are requested in parallel,
						// and the poll thread blocks until both finish.
						Task.WaitAll(
							_tmStatuses != null
								? Owner._api.UpdateTagsPropertiesAndClassData(_tmStatuses, PreferApi.Get)
								: Task.CompletedTask,
							_tmAnalogs != null
								? Owner._api.UpdateTagsPropertiesAndClassData(_tmAnalogs, PreferApi.Get)
								: Task.CompletedTask
						);
					}

					List<IActivate> activatelist = null;
					_movableEntityList.Clear();
					// Walks the displayed items, collecting widgets that are not yet active and
					// movable point entities, each added once.
					Owner.MapItems?.ForEach(item =>
					{
						MapAtom atom = MapUtil.MapItemToAtom(item);
						if (atom == null)
							return;
						MapEntity windowfEntity = atom.Owner;
						if (atom is MapWidgetAtom widgetAtom && !widgetAtom.Widget.IsActive)
						{
							AddToList(ref activatelist, widgetAtom.Widget);
						}
						if (windowfEntity.IsMovable && !_movableEntityList.Contains(windowfEntity))
						{
							if (windowfEntity is MapPointEntity pointEntity)
								_movableEntityList.Add(pointEntity);
						}
					});
					if (activatelist != null)
						Execute.OnUIThread(() =>
						{
							// The UI-thread callback can run after the executor was told to stop,
							// so it checks again before activating.
							if (IsExecutorNeedStop(executorIdentity))
								return;
							foreach (IActivate item in activatelist)
							{
								item.Activate();
							}
						});
				}
				if (IsExecutorNeedStop(executorIdentity))
					return;

				if (_tmTags != null)
				{
					// Statuses and analogs are refreshed in parallel and the iteration waits for
					// both.
					Task t1 = _tmStatuses != null
						? Owner._api.UpdateStatuses(_tmStatuses, PreferApi.Get)
						: Task.CompletedTask;
					Task t2 = _tmAnalogs != null
						? Owner._api.UpdateAnalogs(_tmAnalogs, PreferApi.Get)
						: Task.CompletedTask;
					Task.WaitAll(t1, t2);
				}

				if (IsExecutorNeedStop(executorIdentity))
					return;

				if (_movableEntityList.Count > 0)
				{
					Execute.OnUIThread(() =>
					{
						foreach (MapPointEntity windowfEntity in _movableEntityList)
						{
							// Stops part-way through the list when the executor is told to stop.
							if (IsExecutorNeedStop(executorIdentity))
								return;
							windowfEntity.UpdateMovableLocation();
						}
					});
				}
			}

			/// <summary>
			/// Creates the list on first use, so it stays null when no widget needs activation;
			/// null items are ignored.
			/// </summary>
			private void AddToList(ref List<IActivate> list, IActivate item)
			{
				if (item == null)
					return;
				if (list == null)
					list = new List<IActivate>();
				list.Add(item);
			}
		}

	}
}
