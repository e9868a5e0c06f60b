/*
 * Backs a map editing document. It loads one map's settings and entities, shows them both as items
 * on a map layer and as a list of proxies, lets the user add, edit, move and delete entities and
 * their anchors, and writes all changes to PostgreSQL in one transaction. CanChangeDocIdAsync
 * reads the map settings and tile source. The first polling activation installs the tile provider
 * and starts MapItemsReader, which calls SetEntities back; that method queues OnDataLoaded on the
 * UI thread to build MapItems. Edits keep _entities, _uiEntities and MapItems in step and set
 * IsModified, which SaveAsync and SaveDataOnClose clear once the save succeeds.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using static AppBaseNs.JoFeature;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Editors;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Npgsql;
using Serilog.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using Tin.Core;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Map.Documents.Design;

/// <summary>
/// Exported under IMapDesigner with a NonShared creation policy, so MEF builds a separate instance,
/// with its own entities and view, for each import.
/// </summary>
[ViewType(typeof(DesignerView))]
[Export(typeof(IMapDesigner))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class DesignerVm : DocumentEh, IMapDesigner, IMapDesignerInternal, IMapItemsReaderContext, IServiceCollection, IWidgetsReceiverEx, IWidgetsReceiver
{
    /// <summary>
    /// Data API used to fill tag properties, class data and current values for the tags that
    /// entities reference.
    /// </summary>
    private readonly IOikDataApi _api;
    /// <summary>
    /// The model of every entity on the map. Saving, widget activation and MapItems rebuilding all
    /// read from this list, so each entity with a proxy must be in it.
    /// </summary>
    private readonly List<MapEntity> _entities = [];
    /// <summary>
    /// Ids of entities that already exist in the database and were removed since the last save.
    /// SaveCore deletes these rows and clears the list only after the transaction commits.
    /// </summary>
    private readonly List<Guid> _removedEntities = [];
    /// <summary>
    /// One proxy per entity in _entities, in list order. ReplaceEntityAsync reinserts a replacement
    /// at its predecessor's index, so editing never reorders the list.
    /// </summary>
    private readonly BindableCollection<EntityProxy> _uiEntities = [];

    /// <summary>
    /// Builds every command before InitializeDataDocument, because the data document receives
    /// AddEntityCommand. ToggleWidgetListCommand must exist before the first UpdateDesignTools call
    /// sets its glyph and tooltip.
    /// </summary>
    [ImportingConstructor]
    public DesignerVm(IInfrastructure infr, IOikDataApi api)
    {
        _api = api;
        DisplayName = "Редактор карты (устаревш.)";

        EntityCustomization = new MapEntity.CustomizationImpl(true) { ToolTipInitialShowDelay = 3000 };

        // Enabled only while IsModified is true. SaveAsync catches its own save errors, so the
        // toast follows every call that finishes.
        SaveCommand = new RelayCommand(async p =>
        {
            await SaveAsync();
            Infrastructure.ToastService.Show(this, "Изменения карты сохранены");
        },
        p => IsModified);

        // Maps a string parameter to an entity type. Any other string leaves
        // MapEntityType.Unknown, which is still passed on. The new entity is placed at the service
        // point rather than at a click position.
        AddEntityCommand = RelayCommand.Create<string>(async entityType =>
        {
            var mapEntityType = MapEntityType.Unknown;
            switch (entityType)
            {
                case "point": mapEntityType = MapEntityType.Point; break;
                case "line": mapEntityType = MapEntityType.Line; break;
                case "polyline": mapEntityType = MapEntityType.Polyline; break;
                case "polygon": mapEntityType = MapEntityType.Polygon; break;
                case "rectangle": mapEntityType = MapEntityType.Rectangle; break;
                case "ellipse": mapEntityType = MapEntityType.Ellipse; break;
                case "t_rectangle": mapEntityType = MapEntityType.TemplatedRectangle; break;
            }
            await AddEntityAsync(mapEntityType, ServicePoint.Location);
        });

        // Dispatches on the input type carried by the context menu item. Tit, Ts, Text and Widget
        // each create a point entity with specific content. Undefined, the default value of the
        // struct field, falls through to the plain editor for EntityType.
        AddEntity2Command = RelayCommand.Create<EntityCreationContext>(async context =>
        {
            switch (context.InputType)
            {
                case EntityInputType.Tit:
                    await AddEntityWithTitAsync(context.Location);
                    break;

                case EntityInputType.Ts:
                    await AddEntityWithTsAsync(context.Location);
                    break;

                case EntityInputType.Text:
                    await AddEntityWithTextAsync(context.Location);
                    break;

                case EntityInputType.Widget:
                    await AddEntityWithWidgetAsync(context.Location, context.WidgetAsXmlString);
                    break;

                default:
                    await AddEntityAsync(context.EntityType, context.Location);
                    break;
            }
        });

        EditEntityCommand = RelayCommand.Create<EntityProxy>(async entityProxy => await EditEntityAsync(entityProxy));

        RemoveEntityCommand = RelayCommand.Create<EntityProxy>(entityProxy => RemoveEntity(entityProxy, needConfirmation: true));

        // Clears the selection first, so that ApplyAnchors removes the old anchors from MapItems.
        // The anchor cache is then invalidated and the entity moved, and reselecting adds anchors
        // built from the new coordinates. The command is enabled only for entities that can take
        // anchor coordinates.
        EntityAssignCoordinatesToCursorCommand = RelayCommand.Create<EntityProxy>(entityProxy =>
            {
                SelectedEntityProxy = null;
                entityProxy.InvalidateAnchorList();
                entityProxy.Entity.AssignAnchorCoordinates(ServicePoint.Location);
                entityProxy.Entity.IsModified = true;
                SelectedEntityProxy = entityProxy;
                IsModified = true;
            },
            entityProxy => entityProxy.Entity.CanAssignAnchorCoordinates());

        // An entity with empty anchor coordinates is ignored. Otherwise the map centers on the
        // anchor, the entity becomes selected and the service point moves there, so a later add
        // command starts at that spot.
        EntityShowAtCenterCommand = RelayCommand.Create<EntityProxy>(entityProxy =>
            {
                Location anchorCoordinates = entityProxy.Entity.GetAnchorCoordinates();
                if (anchorCoordinates.IsEmpty) return;
                MapCenter = anchorCoordinates;
                SelectedEntityProxy = entityProxy;
                SetServicePoint(anchorCoordinates);
            },
            entityProxy => entityProxy.Entity.CanGetAnchorCoordinates());

        // IsWidgetListVisible has a private auto setter that raises no change event, so the toggle
        // notifies by hand before updating the glyph, the tooltip and the lazily created list.
        ToggleWidgetListCommand = new CommandItem
        {
            Command = new RelayCommand(_ =>
            {
                IsWidgetListVisible = !IsWidgetListVisible;
                NotifyOfPropertyChange(() => IsWidgetListVisible);
                UpdateDesignTools();
            })
        };
        // Sets the initial glyph and tooltip for the hidden list.
        UpdateDesignTools();

        SideScreen = new SideScreen { Parent = this };

        InitializeDataDocument();
    }

    /// <summary>
    /// Forces DesignerView as the view type after base creation, in line with the ViewType
    /// attribute.
    /// </summary>
    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        OverrideViewType(typeof(DesignerView));
    }

    /// <summary>
    /// Null until a view is attached; MainIteration uses this to skip ticks before the view exists.
    /// </summary>
    private VisualizationLayer GetLayer() => _view?.VisualizationLayer;

    /// <summary>
    /// Adds a data panel to the side screen. If the created document does not implement
    /// IMapDesignerDataDocument, _dataDocument stays null and later calls on it are skipped through
    /// null checks. The panel shares AddEntityCommand so it can add entities through the same path.
    /// </summary>
    private void InitializeDataDocument()
    {
        _dataSideScreenItem = SideScreen.AddItem(() => new DataVm(Infrastructure), null);
        _dataDocument = _dataSideScreenItem?.GetDocument() as IMapDesignerDataDocument;
        if (_dataDocument == null) return;
        _dataDocument.SetOwner(this);
        _dataDocument.AddEntityCommand = AddEntityCommand;
    }

    /// <summary>
    /// Created with true and a tooltip delay of 3000. Every entity created or edited here receives
    /// this instance.
    /// </summary>
    public MapEntity.ICustomization EntityCustomization { get; }

    #region IMapDesigner

    private SideScreenItem _dataSideScreenItem;
    public SideScreen SideScreen { get; }
    private IMapDesignerDataDocument _dataDocument;

    /// <summary>
    /// Null until OnDataLoaded swaps in a whole new collection and raises the change event. It then
    /// holds entity atoms, shape models, the service point and the selected entity's anchors, so
    /// anchor and add helpers must run only after loading.
    /// </summary>
    public BindableCollection<object> MapItems { get; private set; }

    public BindableCollection<EntityProxy> UiEntities => _uiEntities;

    /// <summary>
    /// Defaults used until CanChangeDocIdAsync copies the stored map's zoom range and zoom.
    /// </summary>
    private int _minZoomLevel = 9;
    private int _maxZoomLevel = 18;
    private int _zoomLevel = 12;

    /// <summary>
    /// 0 while DocId is null, otherwise the key's unsigned value cast to int. Saving refuses any
    /// MapId of 0 or less.
    /// </summary>
    public int MapId => VarKey.IsNull(DocId) ? 0 : (int)DocId.UInt32Value;
    /// <summary>
    /// Tells MapItemsReader to read data in its editable form and to leave out shared items.
    /// </summary>
    bool IMapItemsReaderContext.IsDataForEdit => true;
    bool IMapItemsReaderContext.IsIncludeSharedItems => false;
    public int MinZoomLevel
    {
        get => _minZoomLevel;
        set => SetPropertyValue(ref _minZoomLevel, value);
    }
    public int MaxZoomLevel
    {
        get => _maxZoomLevel;
        set => SetPropertyValue(ref _maxZoomLevel, value);
    }
    /// <summary>
    /// Values outside the current range are clamped before they are stored. With the range 9 to 18,
    /// setting 20 stores 18, so ZoomIn at 18 leaves the level unchanged. Changing MinZoomLevel or
    /// MaxZoomLevel later does not re-clamp a value already stored.
    /// </summary>
    public int ZoomLevel
    {
        get => _zoomLevel;
        set => SetPropertyValue(ref _zoomLevel, CoerceZoomLevel(value));
    }
    private int CoerceZoomLevel(int value)
    {
        if (value < _minZoomLevel) return _minZoomLevel;
        if (value > _maxZoomLevel) return _maxZoomLevel;
        return value;
    }
    private Location _initialCenter;
    public Location InitialCenter
    {
        get => _initialCenter;
        set => SetPropertyValue(ref _initialCenter, value);
    }
    /// <summary>
    /// Reads and writes the view's map directly, so it needs an attached view.
    /// </summary>
    public Location MapCenter
    {
        get => _view.Map.Center;
        set => _view.Map.Center = value;
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new Tools(this);

    public CommandItem ToggleWidgetListCommand { get; private set; }
    public bool IsWidgetListVisible { get; private set; }
    public IWidgetList4CanvasDocument WidgetList { get; private set; }

    /// <summary>
    /// When the list is hidden, only the glyph and tooltip change; a list that was already created
    /// stays in WidgetList for reuse. Showing the list creates it on first use.
    /// </summary>
    private void UpdateDesignTools()
    {
        if (!IsWidgetListVisible)
        {
            ToggleWidgetListCommand.Glyph = '\uE11E';
            ToggleWidgetListCommand.ToolTipContent = "Открыть список виджетов для добавления";
            return;
        }

        EnsureWidgetList();
        ToggleWidgetListCommand.Glyph = '\uE11B';
        ToggleWidgetListCommand.ToolTipContent = "Закрыть список виджетов";
    }
    /// <summary>
    /// Resolves the list from IoC and activates it once; later toggles reuse the same instance.
    /// </summary>
    private void EnsureWidgetList()
    {
        if (WidgetList != null) return;
        WidgetList = IoC.Get<IWidgetList4CanvasDocument>();
        WidgetList.Activate();
        NotifyOfPropertyChange(() => WidgetList);
    }

    public ICommand SaveCommand { get; }
    public ICommand AddEntityCommand { get; }
    public ICommand AddEntity2Command { get; }
    public ICommand EditEntityCommand { get; }
    public ICommand RemoveEntityCommand { get; }
    public ICommand EntityAssignCoordinatesToCursorCommand { get; }
    public ICommand EntityShowAtCenterCommand { get; }

    private EntityProxy _selectedEntityProxy;
    /// <summary>
    /// Assigning the current value does nothing. Otherwise both flags on the proxy and on its
    /// entity are cleared on the old selection and set on the new one. The selected entity's
    /// anchors then replace the previous anchors in MapItems, and the change event fires. Null
    /// clears the selection and removes all anchors.
    /// </summary>
    public EntityProxy SelectedEntityProxy
    {
        get => _selectedEntityProxy;
        set
        {
            if (value == _selectedEntityProxy) return;
            if (_selectedEntityProxy != null) 
            { 
                _selectedEntityProxy.IsSelected = false;
                _selectedEntityProxy.Entity.IsSelected = false;
            }
            if (value != null)
            {
                value.IsSelected = true;
                value.Entity.IsSelected = true;
            }
            _selectedEntityProxy = value;
            ApplyAnchors(_selectedEntityProxy?.GetAnchors());
            NotifyOfPropertyChange(nameof(SelectedEntityProxy));
        }
    }



    /// <summary>
    /// The anchor instances currently in MapItems, remembered so that ApplyAnchors can remove
    /// exactly those before adding a new set.
    /// </summary>
    private IEnumerable<AnchorPoint> CurrentAnchors { get; set; }
    /// <summary>
    /// Removes the previous anchors and adds the new ones, then forces a redraw. It needs MapItems
    /// to exist whenever either set is non-null, and it needs a view for RedrawItems.
    /// </summary>
    private void ApplyAnchors(IEnumerable<AnchorPoint> anchors)
    {
        if (CurrentAnchors != null) MapItems.RemoveRange(CurrentAnchors);
        if (anchors != null) MapItems.AddRange(anchors);
        CurrentAnchors = anchors;
        RedrawItems();
    }

    /// <summary>
    /// Yields the side screen as the document's only extra service.
    /// </summary>
    public IEnumerable GetServices()
    {
        yield return SideScreen;
    }

    #endregion IMapDesigner

    #region PollingObject_events

    /// <summary>
    /// Polling always starts and ticks every 600 on the UI thread without a database connection.
    /// MainIteration relies on this interval to decide when the map has stopped moving.
    /// </summary>
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Always;

    protected override int UpdateInterval => 600;

    protected override ExecutionContextType PollingContextType => ExecutionContextType.UiThread;

    protected override bool PollingUsesConnection => false;

    #endregion PollingObject_events

    #region Settings

    /// <summary>
    /// The marker for the current working location. Add commands place new entities here, and the
    /// assign-coordinates command moves entities to it. OnDataLoaded adds it to MapItems after all
    /// entity items.
    /// </summary>
    public ServicePoint ServicePoint { get; } = new();

    #endregion Settings


    #region WidgetsReceiver_event_delegates

    /// <summary>
    /// Drag-and-drop from the widget list is forwarded to the view; it is ignored while no view is
    /// attached.
    /// </summary>
    void IWidgetsReceiver.OnDragEnter(object sender, DragEventArgs e) => _view?.OnDragEnter(sender, e);
    void IWidgetsReceiver.OnDragLeave(object sender, DragEventArgs e) => _view?.OnDragLeave(sender, e);
    void IWidgetsReceiver.OnDragOver(object sender, DragEventArgs e) => _view?.OnDragOver(sender, e);
    void IWidgetsReceiver.OnDrop(object sender, DragEventArgs e) => _view?.OnDrop(sender, e);
    void IWidgetsReceiverEx.AddWidget(VarKey widgetFactoryId)
    {
    }

    #endregion WidgetsReceiver_event_delegates

    #region Lifecycle

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    /// <summary>
    /// The side screen follows the document's activation only when MemoryLeakPatch is enabled. On
    /// deactivation it is deactivated before the base call.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        if (MemoryLeakPatch.IsEnabled) SideScreen?.Activate();
    }

    protected override void OnDeactivate(bool close)
    {
        if (MemoryLeakPatch.IsEnabled) SideScreen?.Deactivate(close);
        base.OnDeactivate(close);
    }

    private IMapDesignerView _view;
    /// <summary>
    /// One view per instance: attaching a different view after the first throws, and a view that is
    /// not an IMapDesignerView throws ArgumentNullException.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        if (_view != null && view != _view) throw new SystemException("ERROR");
        _view = view as IMapDesignerView;
        ArgumentNullException.ThrowIfNull(_view, nameof(IMapDesignerView));
    }

    /// <summary>
    /// After the view has loaded, it receives this model so it can bind to MapItems and call back
    /// into the designer.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        _view.OnModelLoaded(this);
    }
    /// <summary>
    /// Returns the cached view once one is attached, so repeated lookups do not create another
    /// view.
    /// </summary>
    public override object GetView(object context = null) => _view ?? base.GetView(context);
    #endregion

    #region Entities

    /// <summary>
    /// Closes open side dialogs, creates a blank entity of the requested type and marks it new. The
    /// inner-dialog editor then prepares new data at the given location. Cancelling leaves
    /// everything unchanged; confirming builds a fresh entity from the editor, loads its tag data
    /// and adds it.
    /// </summary>
    private async Task AddEntityAsync(MapEntityType type, Location location)
    {
        SideScreen.CloseDialogs();
        var entity = MapEntity.Create(EntityCustomization, type);
        entity.SetAsNew();

        var editableEntity = EditableEntityBase.Create(this, entity, new EditableEntityBase.CreationContext { PrepareNewData = true, Location = location });
        editableEntity.Parent = this;
        editableEntity.DialogPlace = DialogPlace.Inner;
        var ok = await editableEntity.AddAsync();
        if (!ok) return;

        var newEntity = await CreateEntityAfterEdit(editableEntity);
        await AddEntityFinish(newEntity);
    }
    /// <summary>
    /// Runs completion phases 2 and 3, which need Infrastructure, before the entity is shown. It
    /// then adds the entity to all three collections, selects it and marks the document modified.
    /// The entity's items go into MapItems before the selection adds its anchors.
    /// </summary>
    private async Task AddEntityFinish(MapEntity newEntity)
    {
        await newEntity.CompletePhase2Async(Infrastructure);
        newEntity.CompletePhase3(Infrastructure);
        var newEntityProxy = CreateEntityProxy(newEntity);
        _entities.Add(newEntity);
        _uiEntities.Add(newEntityProxy);
        AddToMapItems(MapItems, newEntity);
        SelectedEntityProxy = newEntityProxy;
        IsModified = true;
    }

    private async Task AddEntityWithTextAsync(Location location)
    {
        await AddEntityWithAtomAsync(location, EditableAtom.InnerType.Text, null);
    }
    public async Task AddEntityWithWidgetAsync(Location location, string widgetAsXmlString)
    {
        await AddEntityWithAtomAsync(location, EditableAtom.InnerType.Widget, widgetAsXmlString);
    }
    /// <summary>
    /// Asks for the atom first; cancelling creates nothing. A new point entity is then wrapped in a
    /// point editor with new data at the location. The atom is appended and the result is built
    /// directly from the editor, with no entity dialog shown.
    /// </summary>
    private async Task AddEntityWithAtomAsync(Location location, EditableAtom.InnerType atomType, string widgetAsXmlString)
    {
        var (ok, editableAtom) = await InputAtomAsync(null, atomType: atomType, widgetAsXmlString: widgetAsXmlString);
        if (!ok) return;

        var entity = new MapPointEntity(EntityCustomization, null);
        entity.SetAsNew();

        var editableEntity = (EditableEntity4Point)EditableEntityBase.Create(this, entity, new EditableEntityBase.CreationContext { PrepareNewData = true, Location = location });
        editableEntity.Atoms.Add(editableAtom);

        var newEntity = await CreateEntityAfterEdit(editableEntity);
        await AddEntityFinish(newEntity);
    }
    /// <summary>
    /// Closes side dialogs and configures an atom editor in the bed dialog place. The atom's
    /// default zoom range runs from the current zoom to the map maximum: at zoom 14 with a maximum
    /// of 18, it shows from 14 to 18. Widget XML is used only for the widget type. The atom is
    /// returned together with the dialog result even on cancel, and callers check the flag.
    /// </summary>
    private async Task<(bool, EditableAtom)> InputAtomAsync(string caption, EditableAtom.InnerType atomType, string widgetAsXmlString)
    {
        SideScreen.CloseDialogs();

        var editableAtom = new EditableAtom(this, null) { Parent = this, DialogPlace = DialogPlace.Bed };
        editableAtom.Configure();
        editableAtom.ItemType = atomType;
        editableAtom.ZoomMin = ZoomLevel;
        editableAtom.ZoomMax = MaxZoomLevel;
        if (atomType == EditableAtom.InnerType.Widget)
        {
            editableAtom.WidgetAsXmlString = widgetAsXmlString;
        }

        var ok = await editableAtom.AddAsync(caption);
        return (ok, editableAtom);
    }

    /// <summary>
    /// Asks for a measurement address in a non-modal bed dialog. Cancelling adds nothing; otherwise
    /// the chosen address becomes the entity's main tag.
    /// </summary>
    private async Task AddEntityWithTitAsync(Location location)
    {
        SideScreen.CloseDialogs();

        var tma = new AppBaseNs.DataPresentation.EditableTma(TmaType.Tit, false) { Parent = this, DialogPlace = DialogPlace.Bed };
        var ok = await tma.EditAsync(false, null);
        if (!ok) return;

        await AddEntityWithTag(tma.GetData(), location);
    }
    /// <summary>
    /// Same as the measurement case but for a signal address, and through a blocking modal dialog
    /// rather than an awaited one.
    /// </summary>
    private async Task AddEntityWithTsAsync(Location location)
    {
        SideScreen.CloseDialogs();

        var tma = new AppBaseNs.DataPresentation.EditableTma(TmaType.Ts, false);
        var ok = tma.AddModal();
        if (!ok) return;

        await AddEntityWithTag(tma.GetData(), location);
    }

    /// <summary>
    /// Builds the point entity without any editor: one MainView tag slot holding the address,
    /// completion phase 1, and a tag atom shown from the current zoom to the map maximum with no
    /// scaling. Tag data is loaded before AddEntityFinish, so the atom can show the tag's
    /// properties and value once it appears.
    /// </summary>
    private async Task AddEntityWithTag(TmaStruct tmaStruct, Location location)
    {
        var newEntity = new MapPointEntity(EntityCustomization, null);
        newEntity.SetAsNew();
        newEntity.Location = location;

        TagSlot tagSlot = new TagSlot
        {
            TagPurpose = TagPurpose.MainView,
            TmAddr = tmaStruct.ToTmAddr()
        };
        newEntity.AddTagSlot(tagSlot);
        newEntity.CompletePhase1AfterEdit();

        var editableAtom = new MapTagAtom(newEntity)
        {
            ZoomRange = new ZoomRange(ZoomLevel, MaxZoomLevel),
            ScaleMethod = ScaleMethod.None
        };
        newEntity.Atoms.Add(editableAtom);

        await ProceedEntityAfterEdit(newEntity);
    
        await AddEntityFinish(newEntity);
    }


    /// <summary>
    /// Selects the entity and opens an editor over it in the inner dialog place. Cancelling leaves
    /// the entity untouched; confirming replaces it with the object the editor builds.
    /// </summary>
    private async Task EditEntityAsync(EntityProxy entityProxy)
    {
        SideScreen.CloseDialogs();
        SelectedEntityProxy = entityProxy;
        var entity = entityProxy.Entity;

        var editableEntity = EditableEntityBase.Create(this, entity, new EditableEntityBase.CreationContext());
        editableEntity.Parent = this;
        editableEntity.DialogPlace = DialogPlace.Inner;
        var ok = await editableEntity.EditAsync();
        if (!ok) return;

        await ReplaceEntityAsync(entityProxy, editableEntity);
    }

    /// <summary>
    /// The editor yields a new entity object, so the old one is removed from all three collections
    /// and disposed. The new proxy is inserted at the old proxy's index: a proxy at index 3 of 5 is
    /// replaced at index 3. MapItems entries are found by mapping each item back to its entity. The
    /// old selection's anchors are dropped when SelectedEntityProxy is reassigned at the end.
    /// </summary>
    private async Task ReplaceEntityAsync(EntityProxy oldEntityProxy, EditableEntityBase editableEntity)
    {
        var oldEntity = oldEntityProxy.Entity;

        var newEntity = await CreateEntityAfterEdit(editableEntity);
        // Flagged so that SaveCore writes it as an update when the entity already exists in the
        // database.
        newEntity.IsModified = true;
        await newEntity.CompletePhase2Async(Infrastructure);
        newEntity.CompletePhase3(Infrastructure);
        var newEntityProxy = CreateEntityProxy(newEntity);

        var index = _uiEntities.IndexOf(oldEntityProxy);
        _uiEntities.Remove(oldEntityProxy);
        var idx = MapItems.ToArray().Where(it => oldEntity == MapUtil.MapItemToEntity(it)).ToArray();
        MapItems.RemoveRange(idx);
        _entities.Remove(oldEntity);
        oldEntity.Dispose();

        _entities.Add(newEntity);
        _uiEntities.Insert(index, newEntityProxy);
        AddToMapItems(MapItems, newEntity);

        SelectedEntityProxy = newEntityProxy;
        IsModified = true;
    }

    /// <summary>
    /// Finds the atom's index in the entity and edits the atom at the same index in the point
    /// editor, which assumes the editor lists atoms in the entity's order. An atom not in the
    /// entity is ignored. Create must return an EditableEntity4Point here, or the cast throws.
    /// </summary>
    private async Task EditAtomAsync(EntityProxy entityProxy, MapAtom atom)
    {
        var entity = entityProxy.Entity;
        var atomIndex = entity.Atoms.IndexOf(atom);
        if (atomIndex == -1) return;

        SideScreen.CloseDialogs();
        SelectedEntityProxy = entityProxy;

        var editableEntity = (EditableEntity4Point)EditableEntityBase.Create(this, entity, new EditableEntityBase.CreationContext());
        var editableAtom = editableEntity.Atoms[atomIndex];
        editableAtom.Parent = this;

        var ok = await editableAtom.EditAsync();
        if (!ok) return;

        await ReplaceEntityAsync(entityProxy, editableEntity);
    }

    public async Task AddWidgetToEntityAsync(MapPointEntity entity, string widgetAsXmlString)
    {
        await AddAtomToEntityAsync(entity, EditableAtom.InnerType.Widget, widgetAsXmlString);
    }
    /// <summary>
    /// Works only for entities that have a proxy. The entity is selected before the atom dialog
    /// opens; cancelling adds nothing. The new atom is appended in a point editor over the entity,
    /// which is then replaced as after a normal edit.
    /// </summary>
    private async Task AddAtomToEntityAsync(MapPointEntity entity, EditableAtom.InnerType atomType, string widgetAsXmlString)
    {
        var entityProxy = FindEntityProxy(entity);
        if (entityProxy == null) return;
        SideScreen.CloseDialogs();
        SelectedEntityProxy = entityProxy;

        var (ok, editableAtom) = await InputAtomAsync("Добавление подэлемента к элементу карты", atomType: atomType, widgetAsXmlString: widgetAsXmlString);
        if (!ok) return;

        var editableEntity = (EditableEntity4Point)EditableEntityBase.Create(this, entity, new EditableEntityBase.CreationContext());
        editableEntity.Atoms.Add(editableAtom);

        await ReplaceEntityAsync(entityProxy, editableEntity);
    }

    /// <summary>
    /// With confirmation, the dialog title shows the proxy's type and data info, and declining
    /// leaves everything as it was. The selection is cleared first so its anchors leave MapItems.
    /// Only entities that already exist in the database are queued for deletion and set IsModified;
    /// unsaved ones simply disappear. The entity is disposed last.
    /// </summary>
    private void RemoveEntity(EntityProxy entityProxy, bool needConfirmation)
    {
        if (needConfirmation)
        {
            var options = new ConfirmDialogOptions
            {
                Title = "Удаление элемента карты. " + entityProxy.TypeInfo + ". " + entityProxy.DataInfo,
                Content = "Подтвердите удаление элемента",
                OkButtonContent = "Удалить"
            };
            var res = Infrastructure.WindowModalService.Confirm(options);
            if (!res) return;
        }

        if (entityProxy == _selectedEntityProxy) SelectedEntityProxy = null;

        var entity = entityProxy.Entity;

        _uiEntities.Remove(entityProxy);
        var idx = MapItems.ToArray().Where(it => entity == MapUtil.MapItemToEntity(it)).ToArray();
        MapItems.RemoveRange(idx);

        _entities.Remove(entity);
        if (entity.IsExists)
        {
            _removedEntities.Add(entity.Id);
            IsModified = true;
        }
        entity.Dispose();
    }

    /// <summary>
    /// View-side entry points: an entity without a proxy is ignored, and the async edits are
    /// started without being awaited.
    /// </summary>
    void IMapDesignerInternal.EditEntity(MapEntity entity)
    {
        var entityProxy = FindEntityProxy(entity);
        if (entityProxy == null) return;
       _ = EditEntityAsync(entityProxy);
    }
    void IMapDesignerInternal.EditAtom(MapAtom atom)
    {
        var entity = atom.Owner;
        var entityProxy = FindEntityProxy(entity);
        if (entityProxy == null) return;
        _ = EditAtomAsync(entityProxy, atom);
    }
    void IMapDesignerInternal.DeleteEntity(MapEntity entity)
    {
        var entityProxy = FindEntityProxy(entity);
        if (entityProxy == null) return;
        RemoveEntity(entityProxy, needConfirmation: true);
    }

    /// <summary>
    /// Reopening the same document id is not treated as a change.
    /// </summary>
    protected override bool CanChangeSameDocId()
    {
        return false;
    }

    /// <summary>
    /// Tile source of the map that CanChangeDocIdAsync read most recently.
    /// </summary>
    MapSourceDto _mapSourceDto;
    /// <summary>
    /// Tile source installed on the first polling activation. Later activations compare against it.
    /// </summary>
    MapSourceDto _activatedMapSourceDto;
    /// <summary>
    /// Refuses a null id or the current id. The map settings and tile source come from the module's
    /// data context. NaN coordinates give an empty center. The zoom range is set before the zoom so
    /// the zoom is clamped against the new range: ZoomMin 5, ZoomMax 15, Zoom 17 yields ZoomLevel
    /// 15.
    /// </summary>
    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        if (VarKey.IsNull(newId)) return false;
        if (VarKey.Equals(newId, DocId)) return false;
        var mapId = (int)newId.UInt32Value;
 
        var mapDto = await InitialModule.Instance.DataContext.GetOrInitializeMapAsync(mapId);
        _mapSourceDto = InitialModule.Instance.DataContext.TryGetMapSource(mapDto.SourceId);

        var center = !double.IsNaN(mapDto.CenterLatitude) && !double.IsNaN(mapDto.CenterLongitude) ? new Location(mapDto.CenterLatitude, mapDto.CenterLongitude) : Location.Empty;
        InitialCenter = center;
        MinZoomLevel = mapDto.ZoomMin;
        MaxZoomLevel = mapDto.ZoomMax;
        ZoomLevel = mapDto.Zoom;
        ServicePoint.Location = center;

        return true;
    }
    /// <summary>
    /// Nothing is read here; entities load on the first polling activation.
    /// </summary>
    protected override Task LoadContentAsync(VarKey newId, object documentContext)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Requires CanChangeDocIdAsync to have found a tile source. The first activation installs a
    /// provider with that single source, allowing zoom levels up to 18, and starts loading
    /// entities. It returns without activating widgets because none are loaded yet; OnDataLoaded
    /// activates them. Later activations activate widgets here.
    /// </summary>
    protected override void OnPollingActivatedBeg(bool isFirst)
    {
        if (_mapSourceDto == null) throw new BelbenoException("ERROR");

        if (isFirst)
        {
            _activatedMapSourceDto = _mapSourceDto;
            var source = new MapSource(_mapSourceDto.SourceId, urlTemplate: _mapSourceDto.TileUrlFormat, maxZoomLevel: 18);
            var provider = new MapProvider();
            provider.AddSource(source);
            _view.SetMapProvider(provider);
            LoadEntitiesAsync();
            return;
        }
        else
        {
            if (_activatedMapSourceDto.SourceId != _mapSourceDto.SourceId) throw new NotImplementedException();
        }

        EnsureIsActiveProceeded(true, false);
    }

    /// <summary>
    /// The primary state follows the visible rectangle and stamps the time of its last change. The
    /// secondary state holds the rectangle last passed to OnMapStateChanged.
    /// </summary>
    readonly DesignerVm.MapState _primaryState = new DesignerVm.MapState();
    readonly DesignerVm.MapState _secondaryState = new DesignerVm.MapState();   // т.к. путается callstack в случае битуплекса
    /// <summary>
    /// StateEquals compares only the rectangle, so a zoom or time difference alone does not count
    /// as a change.
    /// </summary>
    class MapState
    {
        public DateTime Time;
        public LocationRect GeoRect;
        public int ZoomLevel;
        public MapState() { GeoRect = default; }
        public bool StateEquals(MapState other)
        {
            return GeoRect.Equals(other.GeoRect);
        }
    }

    /// <summary>
    /// Reads the visible rectangle on the UI thread and restamps the primary state only when the
    /// rectangle differs. Once it has stayed the same for more than 500 and differs from the
    /// secondary state, visibility is recomputed. With 600 between ticks, a pan seen at one tick is
    /// settled at the next, because 600 is more than 500.
    /// </summary>
    protected override async Task MainIteration(object executorIdentity, CancellationToken stopToken)
    {
        if (IsPollingNeedStop(executorIdentity, stopToken)) return;
        if (!_entitiesLoaded) return;

        var visLayer = GetLayer();
        if (visLayer == null) return;

        await Execute.OnUIThreadAsync(() =>
        {
            var locRect = _view.Map.LocationRect;
            // A new rectangle is built from the corners, so the stored value does not share state
            // with the map's own rectangle.
            var locRect2 = new LocationRect(locRect.Northwest, locRect.Southeast);
            var zoomLevel = _view.Map.ZoomLevel;

            if (!_primaryState.GeoRect.Equals(locRect2))
            {
                _primaryState.Time = DateTime.Now;
                _primaryState.GeoRect = locRect2;
                _primaryState.ZoomLevel = (int)zoomLevel;
            }
            return Task.CompletedTask;
        });

        // Compares with 500 ms; _primaryState.Time is reset on every change, so
        // this holds only after 500 ms with no movement.
        var isSettled = DateTime.Now.Subtract(_primaryState.Time).TotalMilliseconds > 500;
        if (isSettled)
        {
            if (!_secondaryState.StateEquals(_primaryState))
            {
                _secondaryState.Time = DateTime.Now;
                _secondaryState.GeoRect = _primaryState.GeoRect;
                _secondaryState.ZoomLevel = _primaryState.ZoomLevel;
                await Execute.OnUIThreadAsync(() => { OnMapStateChanged(_secondaryState); return Task.CompletedTask; });
            }
        }
    }

    /// <summary>
    /// The last deactivation is passed on to the widgets as disposal.
    /// </summary>
    protected override void OnPollingDeactivatedEnd(bool isLast)
    {
        EnsureIsActiveProceeded(false, isLast);
    }

    /// <summary>
    /// The activation state last applied to widgets. It makes EnsureIsActiveProceeded idempotent,
    /// so repeated calls with the same state do nothing.
    /// </summary>
    private bool _widgetsActive = false;
    /// <summary>
    /// Does nothing before entities load; OnDataLoaded applies the document's current state
    /// afterwards. Otherwise it activates or deactivates the widget of every widget atom in every
    /// entity, skipping atoms that have no widget, and records the new state.
    /// </summary>
    private void EnsureIsActiveProceeded(bool isActive, bool inDisposing)
    {
        if (!_entitiesLoaded) return;
        if (_entities == null) return;
        if (_widgetsActive == isActive) return;

        if (isActive)
        {
            foreach (var entity in _entities)
            {
                foreach (var atom in entity.Atoms)
                {
                    if (atom is MapWidgetAtom widgetAtom)
                    {
                        widgetAtom.Widget?.Activate();
                    }
                }
            }
        }
        else
        {
            foreach (var entity in _entities)
            {
                foreach (var atom in entity.Atoms)
                {
                    if (atom is MapWidgetAtom widgetAtom)
                    {
                        widgetAtom.Widget?.Deactivate(inDisposing);
                    }
                }
            }
        }
        _widgetsActive = isActive;
    }

    #endregion

    #region Map items

    /// <summary>
    /// False from the start of LoadEntitiesAsync until OnDataLoaded has built MapItems. Polling,
    /// widget activation and saving all wait for it.
    /// </summary>
    private bool _entitiesLoaded = false;

    /// <summary>
    /// Clamps an item zoom level to the map's current range, reading the properties so that values
    /// loaded with the map apply.
    /// </summary>
    public int CoerceItemZoom(int value)
    {
        if (value < MinZoomLevel) return MinZoomLevel;
        if (value > MaxZoomLevel) return MaxZoomLevel;
        return value;
    }
    /// <summary>
    /// Clamps both ends and then lowers an inverted minimum to the maximum. With the range 9 to 18,
    /// the input 20 and 7 becomes 18 and 9, and then 9 and 9.
    /// </summary>
    public ZoomRange ToItemZoomRange(int zoomMin, int zoomMax)
    {
        zoomMin = CoerceItemZoom(zoomMin);
        zoomMax = CoerceItemZoom(zoomMax);
        if (zoomMin > zoomMax) zoomMin = zoomMax;
        return new ZoomRange(zoomMin, zoomMax);
    }

    public int ToItemZoomMin(double value) => ToItemZoom(value, MinZoomLevel);
    public int ToItemZoomMax(double value) => ToItemZoom(value, MaxZoomLevel);
    /// <summary>
    /// NaN or infinity falls back to the default. Other values go through ConvertUtils.ToInt with
    /// the same default, and either result is clamped.
    /// </summary>
    public int ToItemZoom(double value, int defaultValue)
    {
        if (double.IsNaN(value) || double.IsInfinity(value)) return CoerceItemZoom(defaultValue);
        var zoom = ConvertUtils.ToInt(value, defaultValue);
        return CoerceItemZoom(zoom);
    }

    public int ToItemZoomMin(int value) => ToItemZoom(value, MinZoomLevel);
    public int ToItemZoomMax(int value) => ToItemZoom(value, MaxZoomLevel);
    /// <summary>
    /// -1 marks an unset value and takes the default. With the range 9 to 18, ToItemZoomMax(-1)
    /// gives 18 and ToItemZoomMin(3) gives 9.
    /// </summary>
    public int ToItemZoom(int value, int defaultValue) => CoerceItemZoom(value == -1 ? defaultValue : value);

    /// <summary>
    /// Clears the model and starts the reader without awaiting it. The reader reports back through
    /// SetEntities, which ends with OnDataLoaded.
    /// </summary>
    void LoadEntitiesAsync()
    {
        _entitiesLoaded = false;

        _entities.Clear();
        _removedEntities.Clear();

        var reader = new MapItemsReader(this);
        reader.ReadAsync();
    }
    /// <summary>
    /// Shares one tag object per address across all entities: the first slot's tag is recorded, and
    /// later slots with the same address receive that instance. Three entities showing the same
    /// address therefore cause a single data request. Tag data loading blocks this thread for at
    /// most 8000. The entities are added whether or not it finished, and OnDataLoaded is queued on
    /// the UI thread.
    /// </summary>
    void IMapItemsReaderContext.SetEntities(List<MapEntity> entities)
    {
        _entities.Clear();
        _removedEntities.Clear();

        if (entities != null)
        {
            var tagDict = new Dictionary<TmAddr, TmTag>();
            foreach (var entity in entities)
            {
                if (entity.TagSlots != null)
                {
                    foreach (var tagInfo in entity.TagSlots)
                    {
                        if(tagDict.TryGetValue(tagInfo.TmAddr, out var sharedTag))
                        {
                            tagInfo.TmTag = sharedTag;
                            continue;
                        }
                        var tag = tagInfo.TryEnsureTmTag();
                        if(tag != null) tagDict.Add(tag.TmAddr, tag);
                    }
                }
            }

            var tags = tagDict.Values.ToArray();
            var task = ProceedTmTagsAsync(tags);
            // Wait returns true when the load finished within 8000, so the error is logged only
            // when it did not.
            var isTimeout = Task.WhenAny(task).Wait(8000);
            if (!isTimeout)
            {
                JoLog.Write(LogEventLevel.Error, "timeout");
            }
            if (isTimeout && !task.IsFaulted)
            {
                var ex = task.Exception;
            }
            _entities.AddRange(entities);
        }

        Execute.BeginOnUIThread(OnDataLoaded);
    }
    /// <summary>
    /// Builds a new items collection and one proxy per entity. The service point is added last, the
    /// loaded flag set and the change raised. Widgets are then activated to match the document's
    /// current state, and the layer redrawn.
    /// </summary>
    void OnDataLoaded()
    {
        var mapItems = new BindableCollection<object>();
        foreach (var entity in _entities)
        {
            AddToMapItems(mapItems, entity);

            var entityProxy = CreateEntityProxy(entity);
            _uiEntities.Add(entityProxy);
        }
        mapItems.Add(ServicePoint);
        MapItems = mapItems;
        _entitiesLoaded = true;
        NotifyOfPropertyChange(() => MapItems);

        EnsureIsActiveProceeded(IsActive, false);
        RedrawItems();
    }
    /// <summary>
    /// Atoms come first. A shape entity adds either itself, when it is the model for a wrapper, or
    /// its ShapeData; other entities add only atoms. Removal by MapUtil.MapItemToEntity has to
    /// recognise each of these item kinds.
    /// </summary>
    static void AddToMapItems(BindableCollection<object> mapItems, MapEntity entity)
    {
        if (entity.Atoms != null)
        {
            foreach (var atom in entity.Atoms) mapItems.Add(atom);
        }
        if (entity is MapShapeEntity shapeEntity)
        {
            if (shapeEntity.IsModelForWrapper)
            {
                mapItems.Add(shapeEntity);
            }
            else if (shapeEntity.ShapeData != null)
            {
                mapItems.Add(shapeEntity.ShapeData);
            }
        }
    }

    /// <summary>
    /// Это важно в дизайнере. в редакторе карты это почему то не важно
    /// </summary>
    public void RedrawItems()
    {
        _view.VisualizationLayer.UpdateLayout();
        _view.VisualizationLayer.ResetItems(raiseLayoutUpdatedEvent: false);
    }

    /// <summary>
    /// Goes through the clamping ZoomLevel setter, so a step past either bound leaves the level
    /// unchanged.
    /// </summary>
    public void ZoomIn()
    {
        ZoomLevel++;
    }
    public void ZoomOut()
    {
        ZoomLevel--;
    }

    /// <summary>
    /// Linear search by reference over the proxies; a null entity or an entity without a proxy
    /// gives null.
    /// </summary>
    private EntityProxy FindEntityProxy(MapEntity entity)
    {
        return entity != null ? _uiEntities.FirstOrDefault(p => p.Entity == entity) : null;
    }
    #endregion

    #region Anchor

    /// <summary>
    /// Hit-tests a 10 by 10 pixel box around the point: pixel (100, 200) gives corners (95, 195)
    /// and (105, 205), converted to coordinates. Only the selected entity's anchors are searched,
    /// and with no selection the result is null.
    /// </summary>
    AnchorPoint IMapDesignerInternal.GetAnchor(Point pixelPoint)
    {
        var map = _view.Map;
        var l1 = Location.GetCoordinates(map, new Point(pixelPoint.X - 5, pixelPoint.Y - 5));
        var l2 = Location.GetCoordinates(map, new Point(pixelPoint.X + 5, pixelPoint.Y + 5));
        var geoRect = new LocationRect(l1, l2);
        return _selectedEntityProxy?.GetAnchor(geoRect);
    }
    /// <summary>
    /// Some drags change the set of anchors; those are re-applied so MapItems shows the new set.
    /// </summary>
    AnchorDragContext IMapDesignerInternal.CreateAnchorDragContext(AnchorPoint anchorBeingDragged,
                                                                   ModifierKeys modifierKeys, Location newLocation)
    {
        if (_selectedEntityProxy == null) return null;
        var result = _selectedEntityProxy.CreateAnchorDragContext(anchorBeingDragged, modifierKeys, newLocation);
        if (result != null && result.IsAnchorListChanged) ApplyAnchors(_selectedEntityProxy.GetAnchors());
        return result;
    }

    void IMapDesignerInternal.DragAnchor(AnchorDragContext context, Location newLocation)
    {
        _selectedEntityProxy?.DragAnchor(context, newLocation);
        IsModified = true;
    }

    void IMapDesignerInternal.UpdateAnchor(AnchorPoint anchor, Location newLocation)
    {
        _selectedEntityProxy?.UpdateAnchor(anchor, newLocation);
        IsModified = true;
    }

    bool IMapDesignerInternal.CanDeleteAnchor(AnchorPoint anchor) => _selectedEntityProxy != null && _selectedEntityProxy.CanDeleteAnchor(anchor);

    /// <summary>
    /// The selected entity's anchors are re-read after the deletion, so the removed anchor also
    /// leaves MapItems.
    /// </summary>
    void IMapDesignerInternal.DeleteAnchor(AnchorPoint anchor)
    {
        if (_selectedEntityProxy == null) return;
        _selectedEntityProxy.DeleteAnchor(anchor);
        ApplyAnchors(_selectedEntityProxy.GetAnchors());
        IsModified = true;
    }

    #endregion Anchor

    #region Clicked

    /// <summary>
    /// Entity reported by the view just before a click. The next OnMapClick consumes it, and a
    /// double click clears it.
    /// </summary>
    private MapEntity _clickCandidate;

    public void SetClickCandidate(MapEntity entity)
    {
        _clickCandidate = entity;
    }

    /// <summary>
    /// A click on an entity other than the selected one only selects it; a candidate without a
    /// proxy clears the selection. A click on the already selected entity, or on empty map, moves
    /// the service point to the click location instead.
    /// </summary>
    public void OnMapClick(Location location)
    {
        if (_clickCandidate != null)
        {
            var entity = _clickCandidate;
            _clickCandidate = null;
            var entityProxy = FindEntityProxy(entity);
            if (entityProxy != _selectedEntityProxy)
            {
                SelectedEntityProxy = entityProxy;
                return;
            }
        }
        SetServicePoint(location);
    }

    /// <summary>
    /// Clears the candidate so the accompanying click does not change the selection. The edit is
    /// queued on the UI thread rather than run inside the input handler.
    /// </summary>
    public void OnEntityDoubleClick(MapEntity entity)
    {
        if (_clickCandidate != null) _clickCandidate = null;

        var entityProxy = FindEntityProxy(entity);
        if (entityProxy == null) return;

        Execute.BeginOnUIThread(async () => await EditEntityAsync(entityProxy));
    }

    #endregion Clicked

    /// <summary>
    /// An empty location is ignored, so the marker keeps its last position.
    /// </summary>
    public void SetServicePoint(Location location)
    {
        if (location.IsEmpty) return;
        ServicePoint.Location = location;
    }

    public Location PixelToGeographic(Point pixelPoint)
    {
        return Location.GetCoordinates(_view.Map, new Point(pixelPoint.X, pixelPoint.Y));
    }

    public Point GeographicToPixel(Location location)
    {
        return location.GetPoint(_view.Map);
    }

    /// <summary>
    /// Longitude span of a horizontal pixel distance, measured from the map's top-left corner at
    /// the current zoom and position.
    /// </summary>
    public double PixelToGeographicWidth(double widthInPixels)
    {
        var l1 = Location.GetCoordinates(_view.Map, new Point(0, 0));
        var l2 = Location.GetCoordinates(_view.Map, new Point(widthInPixels, 0));
        return l2.Longitude - l1.Longitude;
    }

    /// <summary>
    /// Latitude span of a vertical pixel distance, taken top minus lower point so that it is
    /// positive where latitude decreases downwards on screen.
    /// </summary>
    public double PixelToGeographicHeight(double heightInPixels)
    {
        var l1 = Location.GetCoordinates(_view.Map, new Point(0, 0));
        var l2 = Location.GetCoordinates(_view.Map, new Point(0, heightInPixels));
        return l1.Latitude - l2.Latitude;
    }

    public Size PixelToGeographicSize(double widthInPixels, double heightInPixels)
    {
        var l1 = Location.GetCoordinates(_view.Map, new Point(0, 0));
        var l2 = Location.GetCoordinates(_view.Map, new Point(widthInPixels, heightInPixels));
        return new Size(l2.Longitude - l1.Longitude, l1.Latitude - l2.Latitude);
    }

    #region Menu

    /// <summary>
    /// Plain auto properties with no change notification; bound views see a new value only when
    /// they read it again.
    /// </summary>
    public bool ZoomMenuIsVisible { get; set; }

    public bool MenuIsVisible { get; set; }

    /// <summary>
    /// Toggles the data panel and closes both menus, so only one of them is open at a time.
    /// </summary>
    public void ToggleData()
    {
        SideScreen.TogglePanel(_dataSideScreenItem);
        MenuIsVisible = false;
        ZoomMenuIsVisible = false;
    }

    public void ShowData()
    {
        SideScreen.ShowPanel(_dataSideScreenItem);
        MenuIsVisible = false;
        ZoomMenuIsVisible = false;
    }

    /// <summary>
    /// Toggling either menu hides the side panel for the same reason.
    /// </summary>
    public void ToggleMenu()
    {
        MenuIsVisible = !MenuIsVisible;
        SideScreen.HidePanel();
    }

    public void ToggleZoomMenu()
    {
        ZoomMenuIsVisible = !ZoomMenuIsVisible;
        SideScreen.HidePanel();
    }

    public void HideSideScreen()
    {
        SideScreen.HidePanel();
    }

    #endregion Menu

    /// <summary>
    /// CreateResult builds a new entity from the editor's state, and tag data is loaded before the
    /// caller shows or swaps it in.
    /// </summary>
    private async Task<MapEntity> CreateEntityAfterEdit(EditableEntityBase editableEntity)
    {
        var newEntity = editableEntity.CreateResult();
        await ProceedEntityAfterEdit(newEntity);
        return newEntity;
    }

    /// <summary>
    /// Only tags whose class data is not loaded yet are requested, and no request is made when
    /// every tag is ready.
    /// </summary>
    private async Task ProceedEntityAfterEdit(MapEntity entity)
    {
        if (entity.TagSlots != null)
        {
            var tags = new List<TmTag>();
            foreach (var tagInfo in entity.TagSlots)
            {
                var tag = tagInfo.TryEnsureTmTag();
                if (IsNeedUpdateTmTag(tag)) tags.Add(tag);
            }
            if (tags.Count > 0)
            {
                await ProceedTmTagsAsync(tags);
            }
        }
    }

    /// <summary>
    /// Wires the designer's shared commands into each proxy so list rows run the same edit, remove,
    /// move and center logic as the map.
    /// </summary>
    private EntityProxy CreateEntityProxy(MapEntity entity)
    {
        var entityProxy = EntityProxy.Create(this, entity);
        entityProxy.EditCommand = EditEntityCommand;
        entityProxy.RemoveCommand = RemoveEntityCommand;
        entityProxy.AssignCoordinatesToCursorCommand = EntityAssignCoordinatesToCursorCommand;
        entityProxy.ShowAtCenterCommand = EntityShowAtCenterCommand;
        return entityProxy;
    }

    /// <summary>
    /// Splits the tags into statuses and analogs and ignores any other tag type. For each group,
    /// properties and class data are fetched before current values. ConfigureAwait(false) lets the
    /// continuations run off the UI thread. Errors are logged and then rethrown by awaiting an
    /// already faulted task.
    /// </summary>
    private async Task ProceedTmTagsAsync(IEnumerable<TmTag> tags)
    {
        if (tags == null) return;
        try
        {
            var tmStatuses = new List<TmStatus>();
            var tmAnalogs = new List<TmAnalog>();
            foreach (var tag in tags)
            {
                if (tag is TmStatus tmStatus)
                {
                    tmStatuses.Add(tmStatus);
                    continue;
                }
                if (tag is TmAnalog tmAnalog)
                {
                    tmAnalogs.Add(tmAnalog);
                    continue;
                }
            }
            if (tmStatuses.Count > 0)
            {
                await _api.UpdateTagsPropertiesAndClassData(tmStatuses, PreferApi.Oik51).ConfigureAwait(false);
                await _api.UpdateStatuses(tmStatuses, PreferApi.Oik51).ConfigureAwait(false);
            }
            if (tmAnalogs.Count > 0)
            {
                await _api.UpdateTagsPropertiesAndClassData(tmAnalogs, PreferApi.Oik51).ConfigureAwait(false);
                await _api.UpdateAnalogs(tmAnalogs, PreferApi.Oik51).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => ex.Message);
            await Task.FromException(ex);
        }
    }
    /// <summary>
    /// Single-tag form of the same two-step update. The callback runs whether or not a fetch was
    /// needed, and after a fetch it may run on a thread-pool thread because of
    /// ConfigureAwait(false).
    /// </summary>
    public async Task EnsureDataForTmTagAsync(TmTag tmTag, Action callback)
    {
        if (IsNeedUpdateTmTag(tmTag))
        {
            await _api.UpdateTagPropertiesAndClassData(tmTag, PreferApi.Oik51).ConfigureAwait(false);
            if (tmTag is TmStatus tmStatus)
            {
                await _api.UpdateStatus(tmStatus, PreferApi.Oik51).ConfigureAwait(false);
            }
            else if (tmTag is TmAnalog tmAnalog)
            {
                await _api.UpdateAnalog(tmAnalog, PreferApi.Oik51).ConfigureAwait(false);
            }
       }

        callback?.Invoke();
    }
    /// <summary>
    /// Null needs nothing; otherwise a tag needs data while its class data is not loaded.
    /// </summary>
    private static bool IsNeedUpdateTmTag(TmTag tmTag)
    {
        if (tmTag == null) return false;
        return !tmTag.IsClassDataLoaded;
    }


    /// <summary>
    /// Resolves each descriptor before returning the collection, so callers receive resources that
    /// are ready to use.
    /// </summary>
    IEnumerable<ResourceDescriptorEx> IMapDesignerInternal.GetResourceDescriptorCollection(Type resourceType, MapResourcePurpose purpose)
    {
        var descriptors = Infrastructure.GetResourceDescriptorCollectionForType(resourceType);
        foreach (var x in descriptors)
        {
            Infrastructure.TryResolveResource(x, true);
        }
        return descriptors;
    }
    /// <summary>
    /// The fixed set of five glyph characters offered to the editors.
    /// </summary>
    public IEnumerable<char> GetGlyphCollection()
    {
        return ['\uE702', '\uE703', '\uE308', '\uE517', '\uE107'];
    }
    /// <summary>
    /// No items are added while the workspace shows a modal screen, while side-screen dialogs are
    /// open, or when the mouse position is NaN. The geographic point is captured when the menu
    /// opens, so each command creates its entity where the right-click happened. Items without an
    /// InputType use Undefined and go to the plain editor.
    /// </summary>
    public override void CollectContextMenu(CollectorContext context)
    {
        base.CollectContextMenu(context);

        var isModal = TryGetWorkspace()?.ModalScreen?.Visible;
        if (isModal == true) return;
        if (SideScreen.DialogCount > 0) return;

        var pixelPoint = context.MousePosition;
        if (double.IsNaN(pixelPoint.X)) return;

        var geoPoint = Location.GetCoordinates(_view.Map, context.MousePosition);

        var bedItems = context.EnsureBedItems();
        bedItems.Add(new CommandItem { DisplayName = "Установить точку", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { EntityType = MapEntityType.Point, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить точку с измерением", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { InputType = EntityInputType.Tit, EntityType = MapEntityType.Point, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить точку с сигналом", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { InputType = EntityInputType.Ts, EntityType = MapEntityType.Point, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить точку с текстом", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { InputType = EntityInputType.Text, EntityType = MapEntityType.Point, Location = geoPoint } });

        bedItems.Add(new CommandItem { DisplayName = "Установить прямоугольник", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { EntityType = MapEntityType.Rectangle, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить эллипс", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { EntityType = MapEntityType.Ellipse, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить ломаную линию", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { EntityType = MapEntityType.Polyline, Location = geoPoint } });
        bedItems.Add(new CommandItem { DisplayName = "Установить многоугольник", Glyph = '\uE11E', Command = AddEntity2Command, CommandParameter = new EntityCreationContext { EntityType = MapEntityType.Polygon, Location = geoPoint } });
    }



    /// <summary>
    /// An entity is visible when it intersects the settled rectangle and, if its zoom range is not
    /// empty, the zoom lies within it. With a range of 10 to 16 at zoom 17, an entity in view gets
    /// InVisibleRect true and IsVisibleOnMap false. The data list is refreshed afterwards.
    /// </summary>
    private void OnMapStateChanged(MapState state)
    {
        var rect = state.GeoRect;
        var zoom = state.ZoomLevel;

        foreach (var entity in _uiEntities)
        {
            var e = entity.Entity;
            var inVisibleRect = e.IntersectsWith(rect);
            var isVisibleOnMap = inVisibleRect;
            if (isVisibleOnMap)
            {
                var zoomRange = e.ZoomRange;
                if(!zoomRange.IsEmpty)
                {
                    if (zoom < zoomRange.Min) isVisibleOnMap = false; ;
                    if (zoom > zoomRange.Max) isVisibleOnMap = false;
                }
            }
            entity.InVisibleRect = inVisibleRect;
            entity.IsVisibleOnMap = isVisibleOnMap;
        }
        _dataDocument?.RefreshList();
    }

    /// <summary>
    /// Null until entities are loaded and while MapId is 0 or less. Otherwise it captures the
    /// view's current center, the zoom values and the loaded tile source id for the map row.
    /// </summary>
    private SaveContext CreateSaveContext()
    {
        if (!_entitiesLoaded) return null;
        if (_entities == null) return null;
        if (MapId <= 0) return null;

        var context = new SaveContext();
        context.MapDto = new MapDto
        {
            MapId = MapId,
            SourceId = _mapSourceDto.SourceId,
            CenterLongitude = MapCenter.Longitude,
            CenterLatitude = MapCenter.Latitude,
            Zoom = ZoomLevel,
            ZoomMin = MinZoomLevel,
            ZoomMax = MaxZoomLevel,
        };
        return context;
    }
    class SaveContext
    {
        public MapDto MapDto;
        public SaveContext() { }
    }
    /// <summary>
    /// Set for the duration of a save, so a second SaveAsync call made meanwhile returns at once.
    /// </summary>
    private bool _inSave = false;

    /// <summary>
    /// Clears the module's cached map items and IsModified only when SaveCore finishes. Errors go
    /// to ShowError and leave IsModified set, so the save can be retried.
    /// </summary>
    public async Task SaveAsync()
    {
        if (!_entitiesLoaded) return;
        if (_entities == null) return;
        if (MapId <= 0) return;
        if (_inSave) return;
        _inSave = true;

        var context = CreateSaveContext();
        if (context == null) return;
        


        try
        {
            await SaveCore(context);
            InitialModule.Instance.DataContext.ResetMapItems();
            IsModified = false;
        }
        catch (AggregateException exc)
        {
            ShowError(exc.Message);
        }
        catch (Exception exc)
        {
            ShowError(exc.Message);
        }
        finally
        {
            _inSave = false;
        }
    }
    /// <summary>
    /// New entities with a non-empty id are inserted, existing modified ones updated, and
    /// unmodified existing ones skipped. The map row, deletions, inserts and updates share one
    /// transaction; an exception before CommitAsync disposes it uncommitted. Local flags change
    /// only after commit: two removals, one new and one edited entity give two deletes, one insert
    /// and one update, then an empty removal list and all four marked clean.
    /// </summary>
    private async Task SaveCore(SaveContext context)
    {
        Infrastructure.DbService.ValidateAndThrow(DbValidationAction.ConnectToOik);

        var itemsToDelete = _removedEntities.IsNullOrEmpty() ? null : _removedEntities.ToArray();

        var itemsToAdd = new List<MapEntity>();
        var itemsToUpdate = new List<MapEntity>();

        foreach (var entity in _entities)
        {
            if (!entity.IsExists)
            {
                if (!entity.Id.Equals(Guid.Empty))
                {
                    itemsToAdd.Add(entity);
                }
            }
            else
            {
                if (entity.IsModified)
                {
                    itemsToUpdate.Add(entity);
                }
            }
        }

        if (itemsToUpdate.Count == 0) itemsToUpdate = null;
        if (itemsToAdd.Count == 0) itemsToAdd = null;

        using (var sql = Infrastructure.CreateOikSqlConnection())
        {
            await sql.OpenAsync().ConfigureAwait(false);

            await using var transaction = sql.DbConnection.BeginTransaction();
            {
                await using var command = sql.CreateCommand();
                command.Transaction = transaction;

                // Checks for the map row inside the transaction to choose between inserting and
                // updating it.
                command.CommandText = "SELECT exists(select 1 FROM oik_map WHERE mapid=@mapid)";
                command.Parameters.AddWithValue("mapid", NpgsqlTypes.NpgsqlDbType.Integer, context.MapDto.MapId);
                var scalarValue = await command.ExecuteScalarAsync();
                if (scalarValue == null) return;
                var exists = (bool)scalarValue;

                await InsertOrUpdateMap(context, command, !exists).ConfigureAwait(false);

                // One prepared statement, executed once per removed id with only the parameter
                // value changed.
                if (itemsToDelete != null)
                {
                    command.Parameters.Clear();
                    command.CommandText = $"DELETE FROM oik_map_item WHERE id=@id";
                    var parId = command.Parameters.Add("id", NpgsqlTypes.NpgsqlDbType.Uuid);
                    command.Prepare();
                    foreach (var id in itemsToDelete)
                    {
                        parId.Value = id;
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }

                if (itemsToAdd != null)
                {
                    await InsertOrUpdate(context, command, itemsToAdd, isInsert: true).ConfigureAwait(false);
                }

                if (itemsToUpdate != null)
                {
                    await InsertOrUpdate(context, command, itemsToUpdate, isInsert: false).ConfigureAwait(false);
                }

                await transaction.CommitAsync().ConfigureAwait(false);
            }
        }

        _removedEntities.Clear();

        itemsToAdd?.ForEach(entity =>
        {
            entity.SetAsExists();
            entity.IsModified = false;
        });
        itemsToUpdate?.ForEach(entity =>
        {
            entity.IsModified = false;
        });
    }

    /// <summary>
    /// Clears the command's previous parameters and reuses it. An insert writes every column, while
    /// an update writes only the center and zoom, so an existing row keeps its stored zoom range
    /// and source id.
    /// </summary>
    private async Task InsertOrUpdateMap(SaveContext context, NpgsqlCommand command, bool isInsert)
    {
        var dto = context.MapDto;

        command.Parameters.Clear();

        if (isInsert)
        {
            command.CommandText = $@"INSERT INTO oik_map
            (mapid,centerlatitude,centerlongitude,zoom,zoommin,zoommax,sourceid)
            VALUES(@mapid,@centerlatitude,@centerlongitude,@zoom,@zoommin,@zoommax,@sourceid)";
            command.Parameters.AddWithValue("mapid", NpgsqlTypes.NpgsqlDbType.Integer, dto.MapId);
            command.Parameters.AddWithValue("centerlatitude", NpgsqlTypes.NpgsqlDbType.Double, dto.CenterLatitude);
            command.Parameters.AddWithValue("centerlongitude", NpgsqlTypes.NpgsqlDbType.Double, dto.CenterLongitude);
            command.Parameters.AddWithValue("zoom", NpgsqlTypes.NpgsqlDbType.Integer, dto.Zoom);
            command.Parameters.AddWithValue("zoommin", NpgsqlTypes.NpgsqlDbType.Integer, dto.ZoomMin);
            command.Parameters.AddWithValue("zoommax", NpgsqlTypes.NpgsqlDbType.Integer, dto.ZoomMax);
            command.Parameters.AddWithValue("sourceid", NpgsqlTypes.NpgsqlDbType.Integer, dto.SourceId);
        }
        else
        {
            command.CommandText = $@"UPDATE oik_map
            SET centerlatitude=@centerlatitude, centerlongitude=@centerlongitude, zoom=@zoom
            WHERE mapid=@mapid";
            command.Parameters.AddWithValue("mapid", NpgsqlTypes.NpgsqlDbType.Integer, dto.MapId);
            command.Parameters.AddWithValue("centerlatitude", NpgsqlTypes.NpgsqlDbType.Double, dto.CenterLatitude);
            command.Parameters.AddWithValue("centerlongitude", NpgsqlTypes.NpgsqlDbType.Double, dto.CenterLongitude);
            command.Parameters.AddWithValue("zoom", NpgsqlTypes.NpgsqlDbType.Integer, dto.Zoom);
        }

        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Declares the parameters once, prepares the statement and then only sets values for each
    /// entity. The map id is bound only for inserts; updates match rows by id alone. A negative
    /// z-index is stored as NULL, and the other optional values go through ToDbNull.
    /// </summary>
    private async Task InsertOrUpdate(SaveContext context, NpgsqlCommand command, List<MapEntity> items, bool isInsert)
    {
        if (items == null) return;

        command.Parameters.Clear();

        if (isInsert)
        {
            command.CommandText = $@"INSERT INTO oik_map_item
            (mapid, id, entitytype, xml2, latitude, longitude, zoommin, zoommax, zindex, title, extracontent)
            VALUES(@mapid, @id, @entitytype, @xml2, @latitude, @longitude, @zoommin, @zoommax, @zindex, @title, @extracontent)";
            command.Parameters.Add("mapid", NpgsqlTypes.NpgsqlDbType.Integer);
        }
        else
        {
            command.CommandText = $@"UPDATE oik_map_item
            SET entitytype=@entitytype, xml2=@xml2, latitude=@latitude, longitude=@longitude, zoommin=@zoommin, zoommax=@zoommax, 
            zindex=@zindex, title=@title, extracontent=@extracontent
            WHERE id=@id";
        }
        command.Parameters.Add("id", NpgsqlTypes.NpgsqlDbType.Uuid);
        command.Parameters.Add("entitytype", NpgsqlTypes.NpgsqlDbType.Integer);
        command.Parameters.Add("xml2", NpgsqlTypes.NpgsqlDbType.Xml);
        command.Parameters.Add("latitude", NpgsqlTypes.NpgsqlDbType.Double);
        command.Parameters.Add("longitude", NpgsqlTypes.NpgsqlDbType.Double);
        command.Parameters.Add("zoommin", NpgsqlTypes.NpgsqlDbType.Double);
        command.Parameters.Add("zoommax", NpgsqlTypes.NpgsqlDbType.Double);
        command.Parameters.Add("zindex", NpgsqlTypes.NpgsqlDbType.Integer);
        command.Parameters.Add("title", NpgsqlTypes.NpgsqlDbType.Text);
        command.Parameters.Add("extracontent", NpgsqlTypes.NpgsqlDbType.Text);

        command.Prepare();

        foreach (var entity in items)
        {
            var dto = entity.ToDto();
            if (isInsert) command.Parameters["mapid"].Value = context.MapDto.MapId;
            command.Parameters["id"].Value = dto.Id;
            command.Parameters["entitytype"].Value = (int)dto.EntityType;
            command.Parameters["xml2"].Value = dto.Stage2Xml;
            command.Parameters["latitude"].Value = dto.Latitude.ToDbNull();
            command.Parameters["longitude"].Value = dto.Longitude.ToDbNull();
            command.Parameters["zoommin"].Value = dto.ZoomMin.ToDbNull();
            command.Parameters["zoommax"].Value = dto.ZoomMax.ToDbNull();
            command.Parameters["zindex"].Value = dto.ZIndex < 0 ? DBNull.Value : dto.ZIndex;
            command.Parameters["title"].Value = dto.Title.ToDbNull();
            command.Parameters["extracontent"].Value = dto.ExtraContent.ToDbNull();

            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reports the error twice: as a toast and as a blocking message box.
    /// </summary>
    private void ShowError(string text)
    {
        Infrastructure.ToastService.Show(this, text);
        MessageBox.Show(text);
    }

    /// <summary>
    /// Marks the document as one that saves data, so SaveDataOnClose runs when it closes.
    /// </summary>
    protected override bool IsSaveFacility() => true;
    protected override void SaveDataOnClose()
    {
        var context = CreateSaveContext();
        if (context == null) return;

        // Saving on close blocks the caller for at most one second; the map items are reset once
        // the save has committed, the modified flag only when it has finished in time, and errors
        // are only logged.
        try
        {
            // Task.Run starts SaveCore on a pool thread, so its awaits do not need the calling
            // thread that Wait is blocking.
            if (!Task.Run(async () =>
                {
                    await SaveCore(context);
                    InitialModule.Instance.DataContext.ResetMapItems();
                }).Wait(1000)) return;
        }
        catch (AggregateException exc)
        {
            JoLog.Write(LogEventLevel.Error, exc.Message);
            return;
        }
        IsModified = false;
    }


    /// <summary>
    /// Parameter of AddEntity2Command. InputType left at its default selects the plain editor for
    /// EntityType, and WidgetAsXmlString is read only for the Widget input type.
    /// </summary>
    struct EntityCreationContext
    {
        public EntityInputType InputType;
        public MapEntityType EntityType;
        public Location Location;
        public string WidgetAsXmlString;
    }
    /// <summary>
    /// Undefined is listed first so that it is the default value of the field.
    /// </summary>
    enum EntityInputType
    {
        Undefined,
        Tit,
        Ts,
        Text,
        Widget,
    }
}
