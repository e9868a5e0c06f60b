/*
 * Lazily builds and caches one workspace holder and document per registered item id, so that
 * repeated show and get calls reuse the same pair. Both objects are held only through weak
 * references, so either may be garbage-collected. When either one is gone, EnsureObjects rebuilds
 * both together from the document factory and the infrastructure. The owning manager calls
 * ClearReferences when the shell removes the holder, which forces a fresh pair on the next Show or
 * GetDocument.
 */
using System;
using Belbeno.Oik.Utils;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
  internal class WorkspaceSingleton : IWorkspaceSingleton
  {
    private readonly IInfrastructure _infr;
    private readonly WorkspaceHolderLockSeverity _lockSeverity;
    /// <summary>
    /// Weak, so the cache alone does not keep a closed holder or its document in memory.
    /// </summary>
    private readonly WeakReference<IWorkspaceHolder> _workspaceHolderReference = new (null);
    private readonly WeakReference<IDocument> _documentReference = new (null);

    public WorkspaceSingletonManager Manager { get; }
    public string ItemId { get; }
    public IDocFactory DocFactory { get; }

    public WorkspaceSingleton(WorkspaceSingletonManager manager, string itemId, IDocFactory docFactory,
      WorkspaceHolderLockSeverity lockSeverity) {
      _infr = manager.Infr;
      Manager = manager;
      ItemId = itemId;
      DocFactory = docFactory;
      _lockSeverity = lockSeverity;
    }

    /// <summary>
    /// Called by the manager when the shell removes this item's holder, so a stale holder is never
    /// reactivated.
    /// </summary>
    internal void ClearReferences() {
      _workspaceHolderReference.SetTarget(null);
      _documentReference.SetTarget(null);
    }

    public void Close() {
      // Nothing to close if the holder was never created or has already been collected.
      if (!_workspaceHolderReference.TryGetTarget(out var workspaceHolder)) return;
      workspaceHolder.TryClose(true);
    }

    public void Show(WorkspacePreferences workspacePreferences = null) {
      EnsureObjects(out var workspaceHolder, out var doc);
      _infr.Shell.ActivateWorkspaceHolder(workspaceHolder, workspacePreferences);
    }

    public IDocument GetDocument() {
      EnsureObjects(out var workspaceHolder, out var doc);
      return doc;
    }

    /// <summary>
    /// If either target is missing, both are rebuilt, which keeps the holder and document paired.
    /// It throws if the pair still cannot be read right after creation.
    /// </summary>
    private void EnsureObjects(out IWorkspaceHolder holder, out IDocument doc) {
      holder = null; doc = null;
      if (!_workspaceHolderReference.TryGetTarget(out holder) || !_documentReference.TryGetTarget(out doc))
        CreateObjects();

      if (!_workspaceHolderReference.TryGetTarget(out holder) || !_documentReference.TryGetTarget(out doc))
        throw new SystemException("ERROR");
    }

    private void CreateObjects() {
      // Clearing first means a failure partway through leaves no half-updated pair cached.
      _workspaceHolderReference.SetTarget(null);
      _documentReference.SetTarget(null);
      var doc = DocFactory.MakeDocument<IDocument>();
      var ws = _infr.CreateCanvasWorkspace();
      // The bed is locked before the holder wraps the workspace and before the document is set as
      // its bed.
      ws.IsBedLocked = true;
      var workspaceHolder = _infr.CreateSingletonWorkspaceHolder(ItemId, ws, _lockSeverity);
      ws.DecorateDocumentAndSetBed(doc, ChangeOverlays.Custom);
      // References are stored only after construction succeeds.
      _workspaceHolderReference.SetTarget(workspaceHolder);
      _documentReference.SetTarget(doc);
    }
  }
}
