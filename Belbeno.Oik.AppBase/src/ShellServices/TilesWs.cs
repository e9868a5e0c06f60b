/*
 * Hosts a workspace whose content is a grid of tile documents kept in a TileContainer, and manages
 * that workspace's names, context resources, view lifetime, tile scale and XML persistence.
 * Activating or deactivating the workspace does the same to the container, which releases tiles
 * that are closed. A context-resource index is stored on its own and applied to the view only
 * after the view has loaded, and later changes are applied when requested. The nested Serializer
 * writes the scale, the resource index and each tile. The nested LoaderAdapter reads the same
 * element names back and builds tiles from them. Members that handle documents return nothing or
 * null.
 */
using Caliburn.Micro;
using Serilog.Events;
using System;
using System.Text;
using System.Xml;
using Tin.Core.Commands;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using System.Windows;
using System.Windows.Input;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
[ViewType(typeof(TilesWsView))]
public class TilesWs : SyncScreen,
    ITilesWorkspace,
    IHaveContextResources,
    ITileContainerOwner,
    ITilesWorkspaceInternal
{
  protected InfrastructureNs.Infrastructure Infr { get; private set; }

  public WorkspaceType WorkspaceType => WorkspaceType.Tiles;
  public Guid WorkspaceId { get; set; }
  public Uri IconUri => null;
  public bool IsIcon => false;

  public  static string ToolCollectionKey => "tiles";
  
  public virtual string GetToolCollectionKey() => ToolCollectionKey;

  #region NAMES, NOTIFIES ---------------------------------------------------

private string _workspaceName;

public override string DisplayName
{
    get => GetShortDisplayName();
    set => SetWorkspaceName(value, true);
}

public string WorkspaceName
{
    get => _workspaceName;
    set => SetWorkspaceName(value, true);
}

public DisplayNameType ShortDisplayNameType { get; set; }

/// <summary>
/// Both DisplayName and WorkspaceName setters come here with notify true; an unchanged value raises
/// nothing, and notify false stores silently.
/// </summary>
protected virtual void SetWorkspaceName(string value, bool notify)
{
    if (value == _workspaceName)
        return;

    _workspaceName = value;

    if (!notify)
        return;

    NotifyOfPropertyChange(() => WorkspaceName);
    NotifyOfPropertyChange(() => DisplayName);
    NotifyOfPropertyChange(() => ShortDisplayName);
    NotifyOfPropertyChange(() => FullDisplayName);
}

public string ShortDisplayName => GetShortDisplayName();
public string FullDisplayName => GetFullDisplayName();

protected virtual string GetShortDisplayName()
{
    // With no name set the runtime sequence number is shown, e.g. RuntimeNpp 7 gives "7".
    return _workspaceName ?? RuntimeNpp.ToString();
}

protected virtual string GetFullDisplayName()
{
    return GetShortDisplayName();
}

public virtual void NotifyOfDisplayPropertiesChange()
{
    NotifyOfPropertyChange(()
        => DisplayName);
    NotifyOfPropertyChange(()
        => ShortDisplayName);
    NotifyOfPropertyChange(()
        => FullDisplayName);
}
#endregion    
#region NAMES, NOTIFIES

private string _description;

public string Description
{
    get => _description;
    set
    {
        if (value == _description)
            return;
        _description = value;
        NotifyOfPropertyChange(() => Description);
    }
}
#endregion NAMES, NOTIFIES
#region ID

public bool HasIdentity()
{
    return !WorkspaceId.Equals(Guid.Empty);
}

/// <summary>
/// A null id matches any workspace; a non-null id matches only this WorkspaceId.
/// </summary>
public bool IsTrue(Guid? id)
{
    if (id.HasValue)
    {
        if (!id.Value.Equals(this.WorkspaceId))
            return false;
    }

    return true;
}
#endregion ID

#region workspace identificator ---------------------------------------------
    
IModalScreen IWorkspace.ModalScreen => null; 

public int RuntimeId { get; } = GlobalUtil.NextRuntimeId();
public int RuntimeNpp { get; } = GlobalUtil.NextRuntimeId2();

#endregion // workspace identificator

#region Context Resources ---------------------------------------------------

private readonly IContextResourceManager _contextResourceManager = ContextResourceManager.Instance;

/// <summary>
/// _contextResourcesIndex: "realized resources index", index into context resources container
/// </summary>
int _contextResourcesIndex = -1;
/// <summary>
/// _loadedContextResourcesIndex  - что загружено сейчас, index into context resources container
/// </summary>
int _loadedContextResourcesIndex = -1;

public int ContextResourcesIndex
{
    get => _contextResourcesIndex;
    // The setter stores the index without touching the view; loading happens later in
    // EnsureContextResources, e.g. when the view loads.
    set => SetContextResources(value, false);
}

public void SetContextResources(int index, bool toLoadResources)
{
    // Non-negative indexes are normalised by the manager and any negative collapses to -1 (none);
    // an unchanged result returns early even if loading was requested.
    index = index >= 0 ? _contextResourceManager.GetValidIndex(index) : -1;

    if (index == _contextResourcesIndex)
        return;

    _contextResourcesIndex = index;
    if (!toLoadResources)
        return;

    EnsureContextResources();
}

public void ShiftContextResources(bool toLoadResources = true)
{
    // Cycles through the manager's entries: with Count 3, index 2 becomes 3, which is out of range
    // and wraps to 0; -1 also becomes 0.
    int index = _contextResourcesIndex + 1;
    if (index < 0 || index >= _contextResourceManager.Count)
        index = 0;
    index = _contextResourceManager.GetValidIndex(index);

    _contextResourcesIndex = index;
    if (!toLoadResources)
        return;

    EnsureContextResources();
}

public void RemoveContextResources()
{
    // -1 makes EnsureContextResources pass null to the view, dropping the applied dictionary.
    _contextResourcesIndex = -1;
    EnsureContextResources();
}

public void EnsureContextResources()
{
    // Before load nothing is applied; OnViewLoaded calls this again so the stored index is not
    // lost.
    if (!IsViewLoaded)
        return;

    int index = _contextResourcesIndex;
    if (index == _loadedContextResourcesIndex)
        return;

    _view?.ReplaceContextResources(index < 0
        ? null
        : _contextResourceManager.TryGetDictionary(index));
    // Recording the applied index makes repeat calls no-ops until the wanted index changes.
    _loadedContextResourcesIndex = index;
}

#endregion        


#region Tiles ---------------------------------------------------------------

private readonly TileContainer _tileContainer;

/// <summary>
/// Callers get the container's own collection, so removing from it triggers the container's release
/// of that tile.
/// </summary>
public IObservableCollection<ITileDocument> Tiles => _tileContainer.Items;

private void ActivateTileContainerItem(ITileDocument item)
{
  _tileContainer.ActivateItem(item);
}

/// <summary>
/// Goes through TileContainer.ActivateItem, so it is ignored during closing and throws for a tile
/// owned by another parent.
/// </summary>
public void AddTile(ITileDocument item)
{
  ActivateTileContainerItem(item);
}

public void RemoveTile(ITileDocument item)
{
  _tileContainer.DeactivateItem(item, close: true);
}

/// <summary>
/// Closing the container releases every tile; any items still left are logged and cleared, and the
/// container is activated again so new tiles can be added.
/// </summary>
public void RemoveTiles()
{
  ((IDeactivate)_tileContainer).Deactivate(close: true);
  if (this._tileContainer.Items.Count > 0)
  {
      // we dont want tocome here
      JoLog.Write(LogEventLevel.Information,
                99,
                10, 
                () => $"what a fuck");
      this._tileContainer.Items.Clear();
  }
  ((IActivate)_tileContainer).Activate();
}

#endregion // Tiles

#region Documents -----------------------------------------------------------

// NEW LOGIC: tiles workspace does nox know about documents //2021_12_20
#region Documment Iterating

public void IterateRegularDocuments<T>(System.Action<DocumentIterationContext, T> callback) where T : class, IDocument
{
}

public void IterateRegularDocuments<T>(DocumentIterationContext context,
    System.Action<DocumentIterationContext, T> callback) // чтобы называть документы последовательно 1. 2, 3...
where T : class, IDocument
{
}

public IDocument GetCurrentDocument() => null;

public void ActivateExistedDocument(DocumentWithLocation location)
{
}

#endregion // Documents

#endregion // Documents
#region Close  

public ICommand UiCloseCommand
{
    get
    {
        // Created on first access and cached, so bindings see one instance.
        return _uiCloseCommand ?? (_uiCloseCommand = CreateUiCloseCommand());
    }
}

protected virtual ICommand CreateUiCloseCommand()
{
    return new RelayCommand((p) =>
    {
        TryClose();
    }, (p) =>
    {
        return true;
    });
}

private ICommand _uiCloseCommand;

/// <summary>
/// Unlike the UI command's TryClose, this deactivates with close directly.
/// </summary>
public void Close()
{
    ((IDeactivate)this).Deactivate(true);
}

#endregion // Close
#region commands ------------------------------------------------------------

private ICommand _addTilesCommand;
private ICommand _saveCommand;

#endregion commands
#region Content ------------------------------------------------------------

// NEW LOGIC: tiles workspace does nox know about documents //2021_12_20

public void ValidateFocus()
{
}

/// <summary>
/// Activates the workspace, then the container, then each tile in that order.
/// </summary>
public void ForceActivateContent()
{
    _ = IsActive;
    ((IActivate)this).Activate();

    ((IActivate)this._tileContainer).Activate();

    this.Tiles.ForEach(o => o.Activate());
}

#endregion Content
#region Screen  ------------------------------------------------------------

private ITilesWorkspaceView _view;

public TilesWs()
{
  ShortDisplayNameType = DisplayNameType.Content;
  
  // The container must exist before the activation below, because OnActivate activates it.
  _tileContainer = new TileContainer(this);
  
  ((IActivate)this).Activate();
}

protected override void OnInitialize()
{
  base.OnInitialize();
  
  var infr = IoC.Get<IInfrastructure>();
  // Direct cast: an IInfrastructure of another type throws here.
  this.Infr = (InfrastructureNs.Infrastructure)infr;
}

protected override void OnActivate()
{
  base.OnActivate();
  
  ((IActivate)this._tileContainer).Activate();
}

protected override void OnDeactivate(bool close)
{
  ((IDeactivate)this._tileContainer).Deactivate(close);
  
  base.OnDeactivate(close);
}

public override void CanClose(System.Action<bool> callback)
{
  base.CanClose(callback);
}

// attach/detach view is needed for the proper IWorkspace lifetime management
// when a workspace is moved from one container to another
protected override void OnViewAttached(object view, object context)
{
  // Attaching a second, different view throws; attaching the same view again is accepted.
  var oldView = _view != null;
  var newView = view != _view;
  if (oldView && newView)
  {
      throw new System.SystemException("ERROR");
  }

  _view = view as ITilesWorkspaceView;
  // A view that is not an ITilesWorkspaceView leaves _view null and throws here.
  System.ArgumentNullException.ThrowIfNull(_view, "ITilesWorkspaceView");
}

protected override void OnViewLoaded(object view)
{
    // Load is accepted once; the flag is set before EnsureContextResources, which returns early
    // unless IsViewLoaded is true.
    if (this._isViewLoaded)
        throw new System.SystemException("ERROR");
    this._isViewLoaded = true;

    this._view.OnModelLoaded(this);

    EnsureContextResources();

    // Subscribers added by ExecuteAfterViewLoad and WaitViewLoadedAsync run here, after resources
    // are applied.
    ViewLoaded?.Invoke(this, new ViewAttachedEventArgs { View = _view });
}

public override object GetView(object context = null) => _view;

private bool _isViewLoaded;

private event System.EventHandler<ViewAttachedEventArgs> ViewLoaded;

// Executes the specified callback when the view is loaded.
// Returns true if the callback has been executed immidiatedly.
public bool ExecuteAfterViewLoad(System.EventHandler<ViewAttachedEventArgs> handler)
{
    if (handler == null)
        return false;

    if (_isViewLoaded)
    {
        handler(this, new ViewAttachedEventArgs { View = _view });
        return true;
    }

    // The wrapper unsubscribes itself before calling the handler, so each handler runs at most
    // once.
    EventHandler<ViewAttachedEventArgs> handlerWrapper = null;
    handlerWrapper = (s, e) =>
    {
        ViewLoaded -= handlerWrapper;
        handler(s, e);
    };
    ViewLoaded += handlerWrapper;
    return false;
}

// Wait for the view is loaded asynchronously.
public System.Threading.Tasks.Task WaitViewLoadedAsync()
{
    // Returns a completed task if already loaded, otherwise one completed by the first ViewLoaded
    // raise.
    var taskSource = new System.Threading.Tasks.TaskCompletionSource<object>();

    if (_isViewLoaded)
    {
        taskSource.SetResult(null);
    }
    else
    {
        EventHandler<ViewAttachedEventArgs> handler = null;
        handler = delegate (object s, ViewAttachedEventArgs e)
            {
                ViewLoaded -= handler;
                taskSource.SetResult(null);
            };
        ViewLoaded += handler;
    }

    return taskSource.Task;
}
#endregion Screen
#region parent/child --------------------------------------------------------

public bool IsLoose() => Parent == null;

/// <summary>
/// None whenever the parent is missing or is not an IWorkspaceHolder.
/// </summary>
public WorkspaceOwnerType OwnerType => this.TryGetWorkspaceHolder()?.OwnerType ?? WorkspaceOwnerType.None;
public IWorkspaceHolder TryGetWorkspaceHolder()
{
    if (Parent is IWorkspaceHolder ws)
        return ws;
    else
        return null;
}

#endregion // parent/child
#region design --------------------------------------------------------------

public bool IsViewLoaded { get => this._isViewLoaded; }
public bool IsDesignMode
{
    get => _isDesignMode;
    set
    {
        if (value == _isDesignMode)
            return;
        _isDesignMode = value;
        NotifyOfPropertyChange(nameof(IsDesignMode));
        // IsRelevantDesignMode reads the same field, so both properties are notified.
        NotifyOfPropertyChange(() => IsRelevantDesignMode); 
    }
}

public bool IsRelevantDesignMode
{
    get => _isDesignMode;
    set => IsDesignMode = value;
}

public bool CanRelevantDesignMode
{
    get
    {
        // True only when a holder exists and its content is unlocked; with no holder, null ==
        // false gives false.
        return TryGetWorkspaceHolder()?.IsContentLocked == false;
    }
}

private bool _isDesignMode;

#endregion // design

#region Workspace Selection    

public bool IsSelected
{
    get
    {
        return _isSelected;
    }
    set
    {
        if (value == _isSelected)
            return;
        _isSelected = value;
        NotifyOfPropertyChange(nameof(IsSelected));
    }
}
        
private bool _isSelected;

#endregion // Workspace Selection

#region tiles scale ----------------------------------------------------

public int TileScale
{
    get => _tileScale;
    set
    {
        if (value == _tileScale)
            return;
        _tileScale = value;
        NotifyOfPropertyChange(nameof(TileScale));
        NotifyOfPropertyChange(() => TilePlaceHolderSide); 
    }
}
private int _tileScale = 1;

/// <summary>
/// E.g. scale 3 gives three times CoreVars.TilePlaceHolderSide.
/// </summary>
public double TilePlaceHolderSide => _tileScale * CoreVars.TilePlaceHolderSide; 

/// <summary>
/// Values below 1 reset to 1; growth stops at 5, so 5 stays 5 and 2 becomes 3.
/// </summary>
public void TileScaleInc()
{
    if (TileScale < 1) { TileScale =1; return; }
    if (TileScale >= 5) { return; }

    TileScale += 1;
}

/// <summary>
/// Values below 1 reset to 1; 1 stays, 3 becomes 2. The setter does not clamp, so a loaded 7 steps
/// down to 6.
/// </summary>
public void TileScaleDec()
{
    if (TileScale < 1) { TileScale = 1; return; }
    if (TileScale == 1) { return; }

    TileScale -= 1;
}
#endregion // tiles scale

#region Serialize ----------------------------------------------------

public void SerializeToFile(string filePath)
{
  // Each call makes its own serializer and disposes it at the end of the method.
  using var serializer = new Serializer(this);
  serializer.SerializeToXmlFile(filePath);
}

public void SerializeToString(StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null)
{
  using var serializer = new Serializer(this);
  serializer.SerializeToString(sb, rootElementName, writerSettings);
}

public void SerializeToXmlWriter(XmlWriter xmlWriter, string rootElementName)
{
  using var serializer = new Serializer(this);
  serializer.SerializeToXmlWriter(xmlWriter, rootElementName);
}

public WorkspaceLoader.AdapterBase CreateLoaderAdapter(WorkspaceLoader loader)
{
  return new LoaderAdapter(loader);
}

#region Serializer

internal class Serializer : WorkspaceSerializerBase
{
  protected readonly TilesWs Workspace;

  public Serializer(TilesWs workspace) : base(workspace)
  {
    Workspace = workspace;
  }

  protected override void WriteTopElements()
  {
      base.WriteTopElements();
      // These names must match the cases in LoaderAdapter.ProceedTopElement.
      Writer.WriteElementString("ContextResourcesIndex", $"{Workspace.ContextResourcesIndex}");
      Writer.WriteElementString("TileScale", $"{Workspace.TileScale}");
  }

  protected override void WriteOtherElements()
  {
    // No Tiles element is written when there are no tiles; each tile writes its own content inside
    // a Tile element.
    if(Workspace.Tiles.Count > 0)
    {
      Writer.WriteStartElement("Tiles");
      foreach (var it in Workspace.Tiles)
      {
        Writer.WriteStartElement("Tile");
        it.Serialize(Writer);
        Writer.WriteEndElement();
      }
      Writer.WriteEndElement();
    }

  }

}
#endregion // Serializer
#region LoaderAdapter

internal class LoaderAdapter : WorkspaceLoader.AdapterBase
{
  protected readonly TilesWs Workspace;

  public LoaderAdapter(WorkspaceLoader loader) : base(loader)
  {
    // Throws if the loader's workspace is not a TilesWs.
    Workspace = (TilesWs)loader.Workspace;
    
  }

  public override void Do()
  {
    base.Do();
  }

  public override void ProceedTopElement(System.Xml.Linq.XElement element)
  {
    // Element names not listed here are ignored.
    switch (element.Name.LocalName)
      {
      case "Tiles": 
        element.Elements("Tile").ForEach(LoadTile);
        
        break;
      case "ContextResourcesIndex": 
        // Unparsable text gives -1 (none); the setter only stores it, so resources apply once the
        // view loads.
        Workspace.ContextResourcesIndex = Belbeno.Oik.Utils.ConvertUtils.ParseInt(element.Value, -1);
        break;
      case "TileScale": 
        // Falls back to scale 1 when the text does not parse.
        Workspace.TileScale = Belbeno.Oik.Utils.ConvertUtils.ParseInt(element.Value, 1);
        break;
      }

  }

  private void LoadTile(System.Xml.Linq.XElement overlayElement)
  {
    if (overlayElement == null)
      return;
    
    // Built in the Tile role; results that are null or not ITileDocument are skipped.
    var doc = DocumentLoader.BuildDocumentFromXElement(overlayElement, DocumentRole.Tile) as ITileDocument;
    if (doc == null)
      return;

    // Added to the collection directly, so TileContainer.ActivateItem with its parent check and
    // guards is not run.
    Workspace.Tiles.Add(doc);
  }


}

#endregion // LoaderAdapter

#endregion // Serialize 

} // class TilesWorkspace

} // ns
