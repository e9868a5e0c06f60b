using System.Collections.Generic;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ExtraWindows;
using Caliburn.Micro;

namespace AppBaseNs.ShellServices
{
    /// <summary>
    /// The shell's tabs: workspace holders, one active at a time. A new holder goes at
    /// AddWithIndex when given (>= 0), else next to the active tab when IsAddNextToActive, else
    /// last; both are set by the shell just before ActivateItem. Added and removed holders are
    /// reported to the shell, which keeps their owner type.
    /// </summary>
    internal sealed class ShellTabContainer : Conductor<IWorkspaceHolder>.Collection.OneActive
    {
        private readonly Shell _shell;

        public ShellTabContainer(Shell shell)
        {
            _shell = shell;
        }

        public bool IsAddNextToActive { get; set; }

        public int AddWithIndex { get; set; } = -1;

        public void Activate() => _ = ((IActivate)this).ActivateAsync();

        public void Deactivate(bool close) => _ = ((IDeactivate)this).DeactivateAsync(close);

        public void ActivateItem(IWorkspaceHolder item)
        {
            if (item == null)
                return;
            if (!Items.Contains(item))
            {
                var index = AddWithIndex >= 0 && AddWithIndex <= Items.Count ? AddWithIndex
                    : IsAddNextToActive && ActiveItem != null ? Items.IndexOf(ActiveItem) + 1
                    : Items.Count;
                Items.Insert(index, item);
                ((IWorkspaceHolderInternal)item).OwnerType = WorkspaceOwnerType.ShellTabs;
                _shell.OnWorkspaceHolderAdded((IWorkspaceHolderInternal)item, WorkspaceOwnerType.ShellTabs);
            }
            _ = ActivateItemAsync(item);
        }

        public void DeactivateItem(IWorkspaceHolder item, bool close) => _ = DeactivateItemCoreAsync(item, close);

        private async Task<bool> DeactivateItemCoreAsync(IWorkspaceHolder item, bool close)
        {
            var wasThere = Items.Contains(item);
            await DeactivateItemAsync(item, close);
            if (!wasThere || Items.Contains(item))
                return false;
            _shell.OnWorkspaceHolderRemoved((IWorkspaceHolderInternal)item, WorkspaceOwnerType.ShellTabs);
            return true;
        }

        /// <summary>
        /// Takes the holder out without asking it and without closing it (it moves elsewhere);
        /// false when it is not a tab.
        /// </summary>
        public async Task<bool> GentleRemoveItemFromParent(IWorkspaceHolder holder)
        {
            if (!Items.Contains(holder))
                return false;
            var internalHolder = (IWorkspaceHolderInternal)holder;
            internalHolder.InGentleRemovingFromParent = true;
            try
            {
                if (ReferenceEquals(ActiveItem, holder))
                {
                    var index = Items.IndexOf(holder);
                    var next = Items.Count > 1 ? Items[index == Items.Count - 1 ? index - 1 : index + 1] : null;
                    await ChangeActiveItemAsync(next, false, default);
                }
                Items.Remove(holder);
                _shell.OnWorkspaceHolderRemoved(internalHolder, WorkspaceOwnerType.ShellTabs);
            }
            finally
            {
                internalHolder.InGentleRemovingFromParent = false;
            }
            return true;
        }

        public void ClearItems() => CloseAll(Items.ToList());

        public void ClearItemsButItem(IWorkspaceHolder butItem) => CloseAll(Items.Where(it => !ReferenceEquals(it, butItem)).ToList());

        public void ClearItemsOnRight(IWorkspaceHolder borderItem)
        {
            var index = Items.IndexOf(borderItem);
            if (index >= 0)
                CloseAll(Items.Skip(index + 1).ToList());
        }

        private void CloseAll(List<IWorkspaceHolder> items) => items.ForEach(it => DeactivateItem(it, true));
    }

    /// <summary>
    /// The shell's extra windows: every holder in it is active and shown in a window of its own
    /// (a MetroWindow, like the main window); the window's controller closes the window when the
    /// holder closes, and a holder closed from its window leaves the container.
    /// </summary>
    internal sealed class ShellWinContainer : Conductor<IWorkspaceHolder>.Collection.AllActive, IConductorOfWindows
    {
        private readonly Shell _shell;
        private readonly Dictionary<IWorkspaceHolder, MetroExtraWindowController> _windows = new();

        public ShellWinContainer(Shell shell)
        {
            _shell = shell;
        }

        public void Activate() => _ = ((IActivate)this).ActivateAsync();

        public void Deactivate(bool close) => _ = ((IDeactivate)this).DeactivateAsync(close);

        /// <summary>Adds the holder in a new window placed as the preferences say, or shows its window.</summary>
        public void ActivateItem(IWorkspaceHolder item, WorkspacePreferences workspacePreferences)
        {
            if (item == null)
                return;
            if (_windows.TryGetValue(item, out var existing))
            {
                existing.Show(false);
                return;
            }
            var internalHolder = (IWorkspaceHolderInternal)item;
            internalHolder.OwnerType = WorkspaceOwnerType.ShellWindows;
            if (workspacePreferences != null)
                internalHolder.WindowStartupLocation = workspacePreferences.WindowStartupLocation;
            _ = ActivateItemAsync(item);
            var controller = new MetroExtraWindowController(item);
            _windows.Add(item, controller);
            item.Deactivated += OnItemDeactivated;
            controller.CreateWindow();
            if (workspacePreferences != null)
                controller.TwoPhaseShow(workspacePreferences);
            else
                controller.Show(false);
            _shell.OnWorkspaceHolderAdded(internalHolder, WorkspaceOwnerType.ShellWindows);
        }

        public void DeactivateItem(IWorkspaceHolder item, bool close) => _ = DeactivateItemAsync(item, close);

        private Task OnItemDeactivated(object sender, DeactivationEventArgs e)
        {
            var item = (IWorkspaceHolder)sender;
            if (!e.WasClosed || !_windows.Remove(item))
                return Task.CompletedTask;
            item.Deactivated -= OnItemDeactivated;
            Items.Remove(item);
            _shell.OnWorkspaceHolderRemoved((IWorkspaceHolderInternal)item, WorkspaceOwnerType.ShellWindows);
            return Task.CompletedTask;
        }

        /// <summary>Takes the holder out of its window without closing it; false when it has none.</summary>
        public async Task<bool> GentleRemoveItemFromParent(IWorkspaceHolder holder)
        {
            if (!_windows.TryGetValue(holder, out var controller))
                return false;
            var internalHolder = (IWorkspaceHolderInternal)holder;
            internalHolder.InGentleRemovingFromParent = true;
            try
            {
                _windows.Remove(holder);
                holder.Deactivated -= OnItemDeactivated;
                Items.Remove(holder);
                await controller.CloseAsync(false);
                _shell.OnWorkspaceHolderRemoved(internalHolder, WorkspaceOwnerType.ShellWindows);
            }
            finally
            {
                internalHolder.InGentleRemovingFromParent = false;
            }
            return true;
        }

        public void ClearItems() => Items.ToList().ForEach(it => DeactivateItem(it, true));

        public IEnumerable<IExtraWindowController> GetWindows() => _windows.Values;

        public IExtraWindowController FindWindow(IWorkspaceHolderInternal workspace)
            => _windows.TryGetValue(workspace, out var controller) ? controller : null;
    }
}
