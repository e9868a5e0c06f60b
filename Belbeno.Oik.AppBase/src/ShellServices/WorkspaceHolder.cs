using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils.Services;
using Tin.Core.Commands;

namespace AppBaseNs.ShellServices
{
    /// <summary>
    /// Holds one workspace in a tab, an extra window or the split panel of the shell (the owner
    /// type says which). A singleton holder stands for a singleton item of the shell; a lock
    /// severity keeps the user from changing its content.
    /// </summary>
    public class WorkspaceHolder : SyncConductor<IWorkspace>, IWorkspaceHolderInternal
    {
        private readonly IInfrastructure _infr;
        private WorkspaceOwnerType _ownerType;
        private bool _isSelected;
        private double _tabMaxWidth = double.PositiveInfinity;
        private ICommand _uiCloseCommand;

        public WorkspaceHolder(IInfrastructure infr, IWorkspace workspace, WorkspaceHolderLockSeverity lockSeverity, string singletonItemId = null)
        {
            _infr = infr;
            LockSeverity = lockSeverity;
            SingletonItemId = singletonItemId;
            if (workspace != null) ActivateWorkspace(workspace);
        }

        public bool IsSpecialTab => false;

        public WorkspaceHolderLockSeverity LockSeverity { get; }

        public IWorkspace Workspace
        {
            get => ActiveItem;
            set => ActivateWorkspace(value);
        }

        public WorkspaceOwnerType OwnerType
        {
            get => _ownerType;
            set
            {
                if (_ownerType == value) return;
                _ownerType = value;
                NotifyOfPropertyChange();
                OwnerChangedEvent.RaiseOnCurrentThread(value);
            }
        }

        public EventHandlerCollection<WorkspaceOwnerType> OwnerChangedEvent { get; } = new EventHandlerCollection<WorkspaceOwnerType>();

        public EventHandlerCollection<IWorkspace, object> WorkspaceChangedEvent { get; } = new EventHandlerCollection<IWorkspace, object>();

        public bool IsWorkspaceLocked => LockSeverity != WorkspaceHolderLockSeverity.None;

        /// <summary>From Overlays up the user adds no widgets and edits no design.</summary>
        public bool IsContentLocked => LockSeverity >= WorkspaceHolderLockSeverity.Overlays;

        /// <summary>From BedInstance up the holder keeps the document it was made with.</summary>
        public bool IsBedLocked => LockSeverity >= WorkspaceHolderLockSeverity.BedInstance;

        public double TabMaxWidth
        {
            get => _tabMaxWidth;
            set
            {
                if (_tabMaxWidth.Equals(value)) return;
                _tabMaxWidth = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsIcon { get; set; } = true;

        public bool IsCloseButton { get; set; } = true;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsSingleton => SingletonItemId != null;

        public string SingletonItemId { get; }

        public bool InGentleRemovingFromParent { get; set; }

        /// <summary>The tab index kept while the holder is closed, so a reopened tab goes back there.</summary>
        public int TempIndex { get; set; } = -1;

        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterOwner;

        public ICommand UiCloseCommand => _uiCloseCommand ??= new RelayCommand(_ => TryCloseSingle());

        public override string DisplayName
        {
            get => Workspace?.ShortDisplayName ?? base.DisplayName;
            set => base.DisplayName = value;
        }

        public bool IsLoose() => Parent == null;

        /// <summary>A holder taken out of the shell has no owner any more.</summary>
        public WorkspaceOwnerType CoerceOwnerType()
        {
            if (IsLoose()) OwnerType = WorkspaceOwnerType.None;
            return OwnerType;
        }

        public IExtraWindowController TryGetWorkspaceWindow() =>
            OwnerType == WorkspaceOwnerType.ShellWindows
                ? _infr.Shell.GetExtraWindows().FirstOrDefault(window => ReferenceEquals(window.Owner, this))
                : null;

        public void ActivateWorkspace(IWorkspace workspace)
        {
            if (ReferenceEquals(ActiveItem, workspace)) return;
            ActivateItem(workspace);
            NotifyOfPropertyChange(nameof(Workspace));
            NotifyOfPropertyChange(nameof(DisplayName));
            WorkspaceChangedEvent.Raise(workspace, this);
        }

        /// <summary>A holder moved into a shell place that shows it is activated there.</summary>
        public void CheckForActivateIn(WorkspaceOwnerType newOwnerType)
        {
            if (newOwnerType != WorkspaceOwnerType.None && !IsActive) Activate();
        }

        public void ForceActivateContent() => Workspace?.ForceActivateContent();

        /// <summary>Closes this holder alone (the tab's close button and menu item).</summary>
        /// <summary>The user closes this one page: a modified document offers to save (UserAction.CloseSinglePage).</summary>
        public void TryCloseSingle()
        {
            _infr.UserAction = UserAction.CloseSinglePage;
            try
            {
                TryClose();
            }
            finally
            {
                _infr.UserAction = UserAction.None;
            }
        }

        public bool IsSystemDocument() => Workspace?.GetCurrentDocument()?.IsSystemDocument == true;
    }
}
