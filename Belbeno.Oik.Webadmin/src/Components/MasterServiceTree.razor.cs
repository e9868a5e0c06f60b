/*
 * Shows the master service configuration tree in a tree list, with a property grid for the
 * selected node, and lets users add, remove or edit nodes and swap reserve roles from a per-row
 * context menu. OnInitializedAsync loads the full tree through CfsApi and converts it to
 * presentation nodes. Menu actions and grid edits then change those nodes in place and set
 * _isDirty. SaveAll converts the single root back to a model and sends it to the server. The
 * splitter layout is kept in the user context, and disposing the component saves pending changes
 * for users in the WriteConfig role.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class MasterServiceTree : OikPage
{
    [Inject]
    public IUserContext UserContext { get; set; }

    [Inject]
    public ILogger<MasterServiceTree> Logger { get; set; }

    private MsTreeNodePresentation CurrentNode { get; set; }

    /// <summary>
    /// Null while no node is selected; the property grid edits the selected node's Properties
    /// object directly.
    /// </summary>
    private IPropertyGridModel PropsToEdit => CurrentNode?.Properties;

    private TelerikContextMenu<ContextMenuItem> _menuRef;

    private TelerikSplitter Splitter { get; set; }

    /// <summary>
    /// True only when an authentication state exists and its user has the WriteConfig role;
    /// DisposeAsyncCore repeats the same check before saving.
    /// </summary>
    private bool ModifyAllowed =>
        AuthService?.AuthenticationState != null
        && AuthService.AuthenticationState.User.IsInRole("WriteConfig");

    /// <summary>
    /// Base type for context menu entries. OnMenuItemClickHandler chooses an action from the
    /// subclass, so a plain ContextMenuItem only serves as the parent of a submenu.
    /// </summary>
    private class ContextMenuItem
    {
        public string Text { get; init; } = string.Empty;
        public MsTreeNodePresentation AssociatedNode { get; init; }

        public IEnumerable<ContextMenuItem> Children { get; set; }
    }

    private class ContextMenuAddItem : ContextMenuItem
    {
        public MsNodeType NewNodeType { get; init; }
    }

    private class ContextMenuSwapReserveRolesItems : ContextMenuItem
    { }

    private class ContextMenuRemoveItem : ContextMenuItem
    { }

    /// <summary>
    /// Rebuilt for the clicked node by OnMenuClick every time before the menu is shown.
    /// </summary>
    private IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

    private IEnumerable<MsTreeNodePresentation> SelectedItems { get; set; } = [];

    /// <summary>
    /// Builds the menu from the node type. The root MasterService node gets an Add submenu offering
    /// Tm, Rb and AutoBackup. A Tm node gets one offering Delta, TmCalc and ExternalTask. Other
    /// types get no Add entry. For example, an Rb node with a reserve configured gets only Swap and
    /// Delete.
    /// </summary>
    private IEnumerable<ContextMenuItem> GetMenuItems(MsTreeNodePresentation node)
    {
        var items = new List<ContextMenuItem>();

        switch (node.Type)
        {
            case MsNodeType.MasterService:
                var msMenu = new ContextMenuItem()
                {
                    Text = L.Button__Add,
                    AssociatedNode = node,
                    Children =
                    [
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name_pcsrv,
                            NewNodeType = MsNodeType.Tm,
                            AssociatedNode = node
                        },
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name_rbsrv,
                            NewNodeType = MsNodeType.Rb,
                            AssociatedNode = node
                        },
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name_abku_pc,
                            NewNodeType = MsNodeType.AutoBackup,
                            AssociatedNode = node
                        }
                    ]
                };
                items.Add(msMenu);
                break;
            case MsNodeType.Tm:
                var tmMenu = new ContextMenuItem()
                {
                    Text = L.Button__Add,
                    AssociatedNode = node,
                    Children =
                    [
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name_delta_pc,
                            NewNodeType = MsNodeType.Delta,
                            AssociatedNode = node
                        },
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name_tmcalc_pc,
                            NewNodeType = MsNodeType.TmCalc,
                            AssociatedNode = node
                        },
                        new ContextMenuAddItem()
                        {
                            Text = L.MsTreeNodePresentation__Name__ext_pc,
                            NewNodeType = MsNodeType.ExternalTask,
                            AssociatedNode = node
                        }
                    ]
                };
                items.Add(tmMenu);
                break;
        }

        // The pattern "Tm or Rb" is tested first, then _reserveType, which is loaded at startup
        // and reloaded after each save.
        if (node.Type is MsNodeType.Tm or MsNodeType.Rb && _reserveType != ReserveType.NoReserve)
        {
            items.Add(
                new ContextMenuSwapReserveRolesItems()
                {
                    Text = L.MasterServiceTree__Button_SwitchReserveRoles,
                    AssociatedNode = node
                }
            );
        }

        // The root is never offered for deletion, so the tree keeps the single root that SaveAll
        // reads with First().
        if (node.Type != MsNodeType.MasterService)
        {
            items.Add(new ContextMenuRemoveItem()
            {
                Text = L.Button__Delete,
                AssociatedNode = node
            });
        }

        return items;
    }

    /// <summary>
    /// Dispatches on the runtime type of the entry. The tree list is rebound after every click so
    /// it picks up the changed Children collections.
    /// </summary>
    private async Task OnMenuItemClickHandler(ContextMenuItem item)
    {
        switch (item)
        {
            case ContextMenuAddItem addItem:
                AddNode(addItem.AssociatedNode, addItem.NewNodeType);
                break;
            case ContextMenuRemoveItem:
                await RemoveNode(item.AssociatedNode);
                break;
            case ContextMenuSwapReserveRolesItems:
                await SwapReserveRoles(item.AssociatedNode);
                break;
        }

        _masterServiceTreeRef?.Rebind();
    }

    private void AddNode(MsTreeNodePresentation parent, MsNodeType newNodeType)
    {
        var newNode = MsTreeNodePresentation.CreateTreeNode(newNodeType, parent);

        // Nodes without children may have a null Children list, so one is created for the first
        // child.
        if (parent.Children == null)
        {
            parent.Children = [newNode];
            _isDirty = true;
            return;
        }

        parent.Children.Add(newNode);
        _isDirty = true;
    }

    private async Task RemoveNode(MsTreeNodePresentation node)
    {
        // The prompt shows the node name, followed by the comment in parentheses when one is set,
        // for example "Name (comment)".
        var confirmMessage = node.LocalizedName +
                             (string.IsNullOrEmpty(node.Comment) ? "" : $" ({node.Comment})");
        var confirm = new ConfirmDialogModel(
            L.Dialog__ConfirmDeleteComponent,
            L.Button__Delete,
            confirmMessage
        );

        bool result = await PopupService.ConfirmAsync(confirm);

        if (!result)
            return;

        // Removes the node only from its parent's in-memory list; the server sees the change only
        // when SaveAll runs.
        node.Parent?.Children?.Remove(node);
        _isDirty = true;
    }

    private async Task OnMenuClick(MsTreeNodePresentation node, ButtonFlatMenuClickedArgs obj)
    {
        _menuItems = GetMenuItems(node);
        // Opens the menu at the click coordinates taken from the flat menu button arguments.
        await _menuRef.ShowAsync(obj.PositionX, obj.PositionY);
    }

    /// <summary>
    /// Holds one element, the root node, or is left empty when loading fails.
    /// </summary>
    private List<MsTreeNodePresentation> _masterServiceTree;
    private TelerikTreeList<MsTreeNodePresentation> _masterServiceTreeRef;

    private MasterServiceTreeContext _context;

    /// <summary>
    /// Set by add, remove and property edits; cleared after a load or a successful save. When it is
    /// still set at disposal, a save is started.
    /// </summary>
    private bool _isDirty;

    private bool _isLoading;

    private ReserveType _reserveType;

    /// <summary>
    /// _isLoading is reset in the finally block on every path, including the early return. An
    /// exception from the load call still propagates after that reset.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isLoading = true;
        _context = UserContext.MasterServiceTreeContext;
        try
        {
            var (fullSconfig, _) = await OikConn.CfsApi.LoadFullMSTree();
            if (fullSconfig == null)
            {
                PopupService.ShowToastError(L.MasterServiceTree__Error_TreeLoadError);
                _masterServiceTree = new List<MsTreeNodePresentation>();
                _isLoading = false;
                return;
            }

            // The root is converted with a null parent.
            _masterServiceTree = [fullSconfig.ToPresentation(null)];
            _reserveType = await OikConn.GetReserveType();

            // Selecting the root gives the property grid content right after load.
            SelectNode(_masterServiceTree.First());
            _isDirty = false;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// The splitter reference exists only after the first render, so the saved layout is restored
    /// here and only once.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender && _context.SplitterState != null)
        {
            Splitter?.SetState(_context.SplitterState);
        }
    }

    private void SelectNode(MsTreeNodePresentation node)
    {
        CurrentNode = node;
        SelectedItems = [node];
    }

    /// <summary>
    /// Asks for confirmation, then settles the auto-backup password, then saves. Afterwards it
    /// reloads server info with the config monitors and fetches the reserve type again, because the
    /// saved tree can change it. Any exception is logged and shown as a toast, and _isDirty stays
    /// set.
    /// </summary>
    private async Task SaveAll()
    {
        try
        {
            var confirm = new ConfirmDialogModel(
                L.Dialog__Confirm__SaveChanges,
                L.Button__Save,
                ""
            );
            bool doSave = await PopupService.ConfirmAsync(confirm);
            if (!doSave || !(await BackupPasswordSetHandled()))
            {
                return;
            }

            await OikConn.CfsApi.SaveFullMSTree(_masterServiceTree.First().ToModel());
            await OikConn.ReloadInfo(reloadConfigMonitors: true);
            _reserveType = await OikConn.GetReserveType();
            _isDirty = false;
            _masterServiceTreeRef?.Rebind();
            PopupService.ShowToast(L.MasterServiceTree__Message_TreeSavedSuccessfully);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to save master service tree\nError Message:\n{0}", e.Message);
            PopupService.ShowToastError(L.MasterServiceTree__Error_TreeSaveError);
        }
    }

    /// <summary>
    /// Returns true at once when no new AutoBackup node exists anywhere in the tree. Otherwise it
    /// asks for a password and sends it to the server. It returns false when the user cancels or
    /// the server reports failure, and either result stops SaveAll.
    /// </summary>
    private async Task<bool> BackupPasswordSetHandled()
    {
        var passwordNeeded = _masterServiceTree.Any(BackupPasswordNeeded);
        if (!passwordNeeded)
            return true;
        var confirm = new SetPasswordDialogModel(
            L.Dialog__SetPasswordForAutobackups,
            string.Empty,
            "OK"
        );

        var (confirmed, newPassword) = await PopupService.SetPasswordAsync(confirm);

        if (!confirmed)
        {
            return false;
        }

        var (success, rc, errMsg) = await OikConn.CfsApi.AddPasswordToAutoBackupDigest(
            newPassword
        );

        if (success)
        {
            return true;
        }

        // The server's error message and return code are logged together.
        Logger.LogError($"{nameof(BackupPasswordSetHandled)}: {errMsg} ({rc})");
        PopupService.ShowToastError(L.MasterServiceTree__Error_FailedToSetAutobackupPassword);
        return false;
    }

    /// <summary>
    /// Depth-first check. It is true if this node is a new AutoBackup node or any descendant is
    /// one. For example, a root whose Tm child holds a freshly added AutoBackup node returns true
    /// two levels down.
    /// </summary>
    private bool BackupPasswordNeeded(MsTreeNodePresentation presentation)
    {
        if (presentation is { IsNew: true, Type: MsNodeType.AutoBackup })
            return true;

        return presentation.Children is not null
               && presentation.Children.Any(BackupPasswordNeeded);
    }

    /// <summary>
    /// Toggles expansion of the clicked row. The expanded items are copied into a set; the stored
    /// equal instance is removed if present, otherwise the clicked item is added, and the new state
    /// is applied.
    /// </summary>
    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
        // Skips rows whose Children is null, but a node with an empty list still toggles.
        if (_masterServiceTreeRef is null || args.Item is not MsTreeNodePresentation { Children: { } })
            return;
        var state = _masterServiceTreeRef.GetState();
        var expandedSet = new HashSet<MsTreeNodePresentation>(state.ExpandedItems);
        if (expandedSet.TryGetValue(
                args.Item as MsTreeNodePresentation,
                out var foundNode
            ))
            expandedSet.Remove(foundNode);
        else
            expandedSet.Add(args.Item as MsTreeNodePresentation);
        state.ExpandedItems = expandedSet;

        await _masterServiceTreeRef.SetStateAsync(state);
        args.ShouldRender = true;
    }

    /// <summary>
    /// Works only for nodes whose properties carry a pipe name. The text returned by the
    /// availability check is shown as the error when a swap is not possible and as the confirmation
    /// question when it is. The swap goes straight to the server and does not mark the tree dirty.
    /// </summary>
    private async Task SwapReserveRoles(MsTreeNodePresentation node)
    {
        if (node.Properties is not ChildNodePropertyPresentation childProps)
            return;
        var (swapAvailable, reason) = await OikConn.ReserveRoleSwapAvailable(
            childProps.PipeName
        );

        if (!swapAvailable)
        {
            PopupService.ShowToastError(reason);
            return;
        }

        var confirm = new ConfirmDialogModel(
            reason,
            L.Button__Confirm,
            ""
        );
        bool choice = await PopupService.ConfirmAsync(confirm);

        if (!choice)
            return;

        var (success, why) = await OikConn.SwapReserveRole(
            childProps.PipeName
        );

        if (success)
        {
            PopupService.ShowToast(L.MasterServiceTree__Message_RoleSwapSuccessfull);
            return;
        }

        PopupService.ShowToastError(why);
    }

    private void OnRowClickHandler(TreeListRowClickEventArgs args)
    {
        // A click on something other than a node clears CurrentNode but leaves SelectedItems
        // unchanged.
        if (args.Item is not MsTreeNodePresentation foundNode)
        {
            CurrentNode = null;
            return;
        }

        SelectNode(foundNode);
    }

    /// <summary>
    /// Keeps the new splitter layout in the user context and saves it, so OnAfterRender can restore
    /// it next time.
    /// </summary>
    private async Task OnSplitterResize()
    {
        if (Splitter != null)
        {
            _context.SplitterState = Splitter.GetState();
            await UserContext.SaveContext();
        }
    }

    /// <summary>
    /// Accepts only BaseNodePropertyPresentation objects, and only while a node is selected. The
    /// grid's object replaces the selected node's Properties and marks the tree dirty.
    /// </summary>
    private void OnModelChanged(IPropertyGridModel obj)
    {
        if (obj is not BaseNodePropertyPresentation)
        {
            return;
        }

        if (CurrentNode == null)
        {
            return;
        }

        _isDirty = true;

        CurrentNode.Properties = (BaseNodePropertyPresentation)obj;
    }

    /// <summary>
    /// Unsaved changes lead to SaveAll on disposal, which still asks the user to confirm before
    /// anything is sent.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        if (AuthService?.AuthenticationState != null
            && AuthService.AuthenticationState.User.IsInRole("WriteConfig")
            && _isDirty)
        {
            await SaveAll();
        }
    }
}
