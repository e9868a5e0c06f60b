/*
 * Serves as a tab-like item in the shell that meets the workspace-holder and screen contracts
 * while doing nothing itself: lifecycle methods are empty, async ones complete at once, and
 * queries return fixed answers. Settable properties only store what callers assign, and get-only
 * ones keep their default values. No member touches another's state, so calls need no particular
 * order.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ExtraWindows;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.ShellServices
{
  public class SpecialTab :
    IWorkspaceHolderInternal, IScreen, IModelTags, IWorkspaceHolder
  {
    /// <summary>
    /// Constant true for every instance, and no member changes it.
    /// </summary>
    public bool IsSpecialTab => true;

    public SpecialTab() {}

    public object Parent { get; }

    public WorkspaceOwnerType OwnerType { get; set; }

    public string DisplayName { get; set; }
    public bool IsActive { get; }
    public bool IsNotifying { get; set; }

    public WindowStartupLocation WindowStartupLocation { get; set; }

    public ICommand UiCloseCommand { get; }

    public bool IsSelected { get; set; }

    /// <summary>
    /// Like IsActive, these lock flags have no setter or initializer, so they always read false.
    /// </summary>
    public bool IsWorkspaceLocked { get; }

    public bool IsContentLocked { get; }

    public bool IsBedLocked { get; }

    public double TabMaxWidth { get; set; }

    public bool IsIcon { get; set; }

    public bool IsCloseButton { get; set; }

    public event EventHandler<ActivationEventArgs> Activated;

    public event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

    public event EventHandler<DeactivationEventArgs> Deactivated;

    public event PropertyChangedEventHandler PropertyChanged;

    // Caliburn.Micro.Core 5's asynchronous screen members: this tab does nothing on them either.
    object IChild.Parent { get => Parent; set { } }
    /// <summary>
    /// These accessors ignore the handler, so subscribing through these interface events never
    /// registers anything.
    /// </summary>
    event AsyncEventHandler<ActivationEventArgs> IActivate.Activated { add { } remove { } }
    event EventHandler<DeactivationEventArgs> IDeactivate.AttemptingDeactivation { add { } remove { } }
    event AsyncEventHandler<DeactivationEventArgs> IDeactivate.Deactivated { add { } remove { } }
    Task IActivate.ActivateAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    Task IDeactivate.DeactivateAsync(bool close, CancellationToken cancellationToken) => Task.CompletedTask;
    /// <summary>
    /// Closing is never vetoed, because the guard answers true at once.
    /// </summary>
    Task<bool> IGuardClose.CanCloseAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    Task IClose.TryCloseAsync(bool? dialogResult) => Task.CompletedTask;

    public void Activate() {}

    public void Deactivate(bool close) {}

    public void TryClose(bool? dialogResult = new bool?()) {}

    public void CanClose(Action<bool> callback) {}

    public void NotifyOfPropertyChange(string propertyName) {}

    public void Refresh() {}

    public bool IsLoose() => false;

    /// <summary>
    /// Returns ShellTabs no matter what the OwnerType property holds, so coercion always places
    /// this item among the shell tabs.
    /// </summary>
    public WorkspaceOwnerType CoerceOwnerType()
    {
      return WorkspaceOwnerType.ShellTabs;
    }

    /// <summary>
    /// No extra window is tied to this item, so the lookup always yields null.
    /// </summary>
    public IExtraWindowController TryGetWorkspaceWindow() => null;

    public bool IsSingleton { get; }

    public string SingletonItemId { get; }

    public IWorkspace Workspace { get; set; }

    public void ActivateWorkspace(IWorkspace workspace) {}

    public bool InGentleRemovingFromParent { get; set; }

    public void CheckForActivateIn(WorkspaceOwnerType newOwnerType) {}

    public void ForceActivateContent() {}

    public void TryCloseSingle() {}

    public int TempIndex { get; set; }

    public EventHandlerCollection<IWorkspace, object> WorkspaceChangedEvent { get; }

    public EventHandlerCollection<WorkspaceOwnerType> OwnerChangedEvent { get; }

    /// <summary>
    /// A fixed answer, like IsLoose above: this item never counts as a system document.
    /// </summary>
    public bool IsSystemDocument() => false;
  }
}
