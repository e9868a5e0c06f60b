/*
 * Registry that maps item ids to WorkspaceSingleton entries and serves show and document requests
 * through ISingletonService. Items are added once per id, and the document factory is then told to
 * configure how the item is shown, either normally or split to a side. Initialize must run before
 * holders removed by the shell are tracked. After it runs, a removed holder that carries a known
 * singleton item id has its cached references cleared, so the next show recreates it.
 */
using System.Collections.Generic;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.ShellServices
{
  public class WorkspaceSingletonManager : IWorkspaceSingletonManager, ISingletonService
  {
    internal IInfrastructure Infr { get; }
    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    internal IShell Shell { get; private set; }

    void ISingletonService.Show(string itemId, WorkspacePreferences workspacePreferences) {
      ShowItem(itemId, workspacePreferences);
    }

    IDocumentBase ISingletonService.GetDocument(string itemId) {
      var result = FindItem(itemId)?.GetDocument();
      // Throws for an unknown id as well as for a null document.
      if (result == null) throw new BelbenoException("ERROR");
      return result;
    }

    private readonly Dictionary<string, WorkspaceSingleton> _items = new ();

    public WorkspaceSingletonManager(IInfrastructure infr) {
      Infr = infr;
    }

    public void Initialize() {
      Shell = Infr.Shell;
      // Holders with no singleton item id, or with an id not registered here, are ignored.
      Shell.WorkspaceHolderRemovedEvent.AddHandler((holder, dummy) => {
        if (string.IsNullOrEmpty(holder.SingletonItemId)) return;
        var foundItem = FindItem(holder.SingletonItemId);
        if (foundItem == null) return;
        foundItem.ClearReferences();
      });
    }

    public void CloseItems() {
      // Closes only holders that are still alive. Entries stay registered.
      _items.ForEach(pair => { pair.Value.Close(); });
    }

    public void AddItem(string itemId, IDocFactory docFactory,
      WorkspaceHolderLockSeverity lockSeverity = WorkspaceHolderLockSeverity.Overlays) {
      AddItemCore(itemId, docFactory, lockSeverity);
    }

    public void AddItemForSplit(string itemId, IDocFactory docFactory, Sides side, double bandWidth,
      WorkspaceHolderLockSeverity lockSeverity = WorkspaceHolderLockSeverity.Overlays) {
      AddItemCore(itemId, docFactory, lockSeverity, true, side, bandWidth);
    }

    private void AddItemCore(string itemId, IDocFactory docFactory,
      WorkspaceHolderLockSeverity lockSeverity, bool isSplit = false,
      Sides side = Sides.None, double bandWidth = double.NaN) {
      // A null factory is silently ignored. A null id falls back to the factory's id, and an id
      // that is already registered keeps its first entry, so ConfigureShow is not called again.
      if (docFactory == null) return;
      if (itemId == null) itemId = docFactory.FactoryId.ToStringCore();
      if (_items.ContainsKey(itemId)) return;
      var item = new WorkspaceSingleton(this, itemId, docFactory, lockSeverity);
      _items.Add(itemId, item);
      // Configuration runs only after the item is in the dictionary, so the factory can already
      // find it by id.
      if (isSplit)
        docFactory.ConfigureShowForSplit(this, itemId, side, bandWidth);
      else
        docFactory.ConfigureShow(this, itemId);
    }

    /// <summary>
    /// Drops only the registry entry and does not close a holder that is open.
    /// </summary>
    public void RemoveItem(string itemId) {
      if (!_items.TryGetValue(itemId, out var item)) return;
      _items.Remove(itemId);
    }

    internal WorkspaceSingleton FindItem(string itemId) {
      return !_items.TryGetValue(itemId, out var item) ? null : item;
    }

    IWorkspaceSingleton IWorkspaceSingletonManager.FindItem(string itemId) {
      return !_items.TryGetValue(itemId, out var item) ? null : item;
    }
    
    public void ShowItem(string itemId, WorkspacePreferences workspacePreferences = null) {
      // Unknown ids are ignored, unlike GetDocument, which throws for them.
      if (_items.TryGetValue(itemId, out var item)) item.Show(workspacePreferences);
    }
  }
}
