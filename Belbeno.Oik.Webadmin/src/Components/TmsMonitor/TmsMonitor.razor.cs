/*
 * Browses the tags of a pipe connection in a hand-built Blazor layout. A tree on the left lists
 * channels with their Rtu items, plus the user's own named lists of tag addresses. Selecting a
 * node fills a paged tag grid, which an UpdateService keeps refreshing every second through
 * UpdateGridTags. User lists and splitter sizes live in a per-pipe TmsMonitorContext that is saved
 * through IUserContext. A new PipeName drops the old connection in SetParametersAsync and connects
 * in OnParametersSetAsync, and UpdateRoot then reloads the tree; event bus messages about the
 * master service or configuration reload it too. The selected tag drives the properties panel, the
 * retro and service-data dialogs, and the trace pane through _traceOptions.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Components.Panes;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource.Extensions;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitor : OikComponent
{
    /// <summary>
    /// Captured by reference in BuildRenderTree and null until that part has rendered; OnMenuClick
    /// uses it with the null-forgiving operator.
    /// </summary>
    TelerikContextMenu<ContextMenuItem>? _menuRef;
    TelerikTreeList<ITmsTreeItem>? _treeRef;
    /// <summary>
    /// Captured in BuildTags, which renders a placeholder instead of the grid while no tree item is
    /// selected, so every Rebind on it goes through the null-conditional operator.
    /// </summary>
    TmsMonitorTags? _gridRef;

    /// <summary>
    /// Taken from OikConn for PipeName in OnParametersSetAsync and OnMasterServiceStateChange, and
    /// set to null when the master service stops; null or not connected makes BuildRenderTree show
    /// the no-connection view.
    /// </summary>
    ITmsConnection? _tmsConn;

    [Inject]
    public IEventBus EventBus { get; set; } = default!;

    [Inject]
    public IJsInterop JsInterop { get; set; } = default!;

    [Inject]
    public ILogger<TmsMonitor> Logger { get; set; } = default!;

    [Inject]
    public IUserContext UserContext { get; set; } = default!;

    /// <summary>
    /// SetParametersAsync compares the incoming value with this one before base assigns it, and a
    /// difference starts a reconnect.
    /// </summary>
    [Parameter]
    public string PipeName { get; set; } = string.Empty;

    /// <summary>
    /// Set by DeleteUserList; OnRowSelected consumes it on the next click on a user list row,
    /// ignoring that one click and resetting the flag.
    /// </summary>
    bool _listDeleted;

    /// <summary>
    /// Created in OnInitialized with a one-second interval that calls UpdateGridTags; it is stopped
    /// before each selection change and started again once the new selection is in place.
    /// </summary>
    UpdateService? _updateService;

    /// <summary>
    /// Items of the single shared context menu; OnMenuClick replaces them to match the clicked node
    /// before showing the menu.
    /// </summary>
    IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

    /// <summary>
    /// Picks entries by node type: the user-list category gets a create entry, a single list gets
    /// rename and delete, and any other node keeps the previous items. Each entry carries the node,
    /// so OnMenuItemClickHandler can act on that node's title.
    /// </summary>
    private async Task OnMenuClick(ICustomList node, ButtonFlatMenuClickedArgs obj)
    {
        _menuItems = node switch
        {
            CustomListCategoryItem => new List<ContextMenuItem>
            {
                new AddMenuItem
                {
                    Text = L.Button__CreateUserList,
                    Node = node
                }
            },
            CustomListItem => new List<ContextMenuItem>
            {
                new RenameMenuItem
                {
                    Text = L.Button__RenameUserList,
                    Node = node
                },
                new DeleteMenuItem
                {
                    Text = L.Button__DeleteUserList,
                    Node = node
                }
            },
            _ => _menuItems
        };

        // Opens the menu at the coordinates the flat menu button reported for the click.
        await _menuRef!.ShowAsync(obj.PositionX, obj.PositionY);
    }

    /// <summary>
    /// Dispatches on the runtime subclass of the clicked entry; delete and rename pass the title of
    /// the node that OnMenuClick stored on those entries.
    /// </summary>
    private async Task OnMenuItemClickHandler(ContextMenuItem menuItem)
    {
        switch (menuItem)
        {
            case AddMenuItem:
                await AddUserList();
                break;
            case DeleteMenuItem:
                await DeleteUserList(menuItem.Node!.Title!);
                break;
            case RenameMenuItem:
                await RenameUserList(menuItem.Node!.Title!);
                break;
        }
    }

    /// <summary>
    /// A new two-element list is built on each read, but both nodes are fields, so UpdateRoot fills
    /// their children in place and the tree sees the same objects.
    /// </summary>
    IEnumerable<ITmsTreeItem> Root =>
        new List<ITmsTreeItem>
        {
            _structureTree,
            _customLists
        };

    /// <summary>
    /// Current monitor context.
    /// </summary>
    TmsMonitorContext _currentContext = new();

    /// <summary>
    /// Current expanded items for tree list.
    /// </summary>
    IEnumerable<ITmsTreeItem> _expandedTreeItems = Enumerable.Empty<ITmsTreeItem>();

    /// <summary>
    /// Name of the currently selected user list.
    /// </summary>
    string? UserListName => _selectedTreeItem is CustomListItem
        ? _selectedTreeItem.Title
        : null;

    /// <summary>
    /// Current tags of the grid.
    /// </summary>
    List<TmTag> _currentTags = new List<TmTag>();

    /// <summary>
    /// Root tree item.
    /// </summary>
    StructureTreeCategoryItem _structureTree = new();

    /// <summary>
    /// Category node whose children are CustomListItem entries, one per key of
    /// _currentContext.UserLists; rebuilt in UpdateRoot and kept in step by the add, rename and
    /// delete handlers.
    /// </summary>
    CustomListCategoryItem _customLists = new();

    /// <summary>
    /// Holds an Rtu item or a user list item when set. The tag source is chosen by its type, and
    /// null makes BuildTags show the not-selected placeholder.
    /// </summary>
    ITmsTreeItem? _selectedTreeItem;

    /// <summary>
    /// Tag chosen in the grid; it feeds the properties panel, the retro and service-data dialogs,
    /// and gets its own refresh on each update tick.
    /// </summary>
    TmTag? _selectedTag;

    /// <summary>
    /// Kind of tag GetRtuTags asks the API for; user lists ignore it because their tags come from
    /// parsed addresses.
    /// </summary>
    TmType _selectedTmType = TmType.Status;

    /// <summary>
    /// Rows per grid page as measured in the browser by OnAfterRenderAsync, never below 1.
    /// </summary>
    int _pageSize = 10;

    bool _retroIsOpen;

    bool _showServiceData;

    /// <summary>
    /// One-slot semaphore taken around UpdateTag's API calls and around the swap of _currentTags in
    /// UpdateGridTags, so a single-tag update and a list swap do not overlap.
    /// </summary>
    SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// While true, BuildRenderTree renders only the loader; it is set during a pipe change and
    /// while UpdateRoot runs.
    /// </summary>
    bool _loadingTree;

    /// <summary>
    /// Id passed to JsInterop.CalculateGridPageSize to measure how many grid rows fit.
    /// </summary>
    const string GridId = "tag-grid";

    /// <summary>
    /// Options for the trace pane: channel, Rtu and kind for a selected Rtu item; a single point
    /// once a grid tag is chosen; null for user lists or no selection.
    /// </summary>
    TmsTraceOptions? _traceOptions;

    /// <summary>
    /// Runs before the new parameters are assigned, so PipeName still holds the old value here. An
    /// unchanged name is simply forwarded. Otherwise the old pipe's connection is removed,
    /// OnParametersSetAsync is flagged to connect the new one, and the loader shows until then.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // GetValueOrDefault gives null when the parameter is absent from this set, and null
        // differs from a non-null PipeName, so it also takes the change path.
        string EnvVal = parameters.GetValueOrDefault<string>("PipeName");

        if (EnvVal == PipeName)
        {
            await base.SetParametersAsync(parameters);
            return;
        }

        // Uses the old PipeName, because base has not yet assigned the new value.
        OikConn.RemoveTmsConnection(PipeName);

        _connectNeeded = true;

        _loadingTree = true;

        await base.SetParametersAsync(parameters);
    }

    bool _connectNeeded;

    /// <summary>
    /// Runs after every parameter set, not only on a pipe change: it always stops polling, clears
    /// the selection and the grid, and reloads the tree. Only when _connectNeeded is set does it
    /// first add the connection and load or create the saved context for the pipe.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_connectNeeded)
        {
            await OikConn.AddTmsConnection(PipeName);

            _connectNeeded = false;
            _loadingTree = false;

            if (PipeName != string.Empty)
            {
                // A known pipe reuses its stored context with its user lists and splitter states.
                // A pipe seen for the first time gets an empty context, which is stored straight
                // away.
                if (UserContext.TmsMonitorContexts.TryGetValue(PipeName, out TmsMonitorContext? context))
                {
                    _currentContext = context;
                }
                else
                {
                    _currentContext = new TmsMonitorContext();
                    await UserContext.SetNamedContext(PipeName, _currentContext);
                }

                // Asks OnAfterRenderAsync to apply the saved splitter states once the splitters
                // exist after a render.
                _shouldGetContext = true;
            }
        }

        _tmsConn = OikConn.GetTmsConnection(PipeName);

        // Polling stops before the selection is cleared, so a tick cannot refill the grid from the
        // old tree item.
        await StopUpdateService();

        _selectedTreeItem = null;

        _selectedTag = null;

        _currentTags.Clear();

        _gridRef?.Rebind();

        await UpdateRoot();
    }

    /// <summary>
    /// The three subscriptions are undone in Dispose; configuration changes are subscribed on the
    /// UI context.
    /// </summary>
    protected override void OnInitialized()
    {
        EventBus.Subscribe<WindowResizedEvent>(OnWindowResized);
        EventBus.Subscribe<MasterServiceStateChanged>(OnMasterServiceStateChange);
        EventBus.SubscribeOnUiContext<TmConfigurationChanged>(OnConfigurationChange);

        // The service is created here but not started; OnRowSelected and OnToggleSelectedTmType
        // start it once a tree item is chosen.
        _updateService = new UpdateService(TimeSpan.FromSeconds(1), UpdateGridTags);
    }

    /// <summary>
    /// Marks the render caused by a page size change, so the next OnAfterRenderAsync returns early
    /// instead of measuring again.
    /// </summary>
    bool _pageSizeRender;
    /// <summary>
    /// Set in OnParametersSetAsync when a named pipe gets its context, and cleared once the
    /// splitter states are applied.
    /// </summary>
    bool _shouldGetContext;

    /// <summary>
    /// Applies saved splitter states on first render or after a pipe switch, then measures the
    /// grid. Example: with _pageSize 10 and a measured 14, _pageSize becomes 14 and one more render
    /// follows; _pageSizeRender makes that render's after-render call skip the measurement.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_pageSizeRender)
        {
            _pageSizeRender = false;
            return;
        }

        // && binds tighter than ||, so this reads _shouldGetContext || (firstRender && PipeName !=
        // "").
        if (_shouldGetContext || firstRender && PipeName != string.Empty)
        {
            // Both states must be present; a context that saved only one splitter applies neither.
            if (_currentContext is not null
                && _currentContext.HorizontalSplitterState is not null
                && _currentContext.VerticalSplitterState is not null)
            {
                _verticalSplitter?.SetState(_currentContext.VerticalSplitterState);
                _horizontalSplitter?.SetState(_currentContext.HorizontalSplitterState);
            }

            _shouldGetContext = false;
        }

        int newPageSize = await JsInterop.CalculateGridPageSize(GridId);

        if (_pageSize != newPageSize)
        {
            // A measured 0 or a negative count becomes 1.
            _pageSize = newPageSize < 1 ? 1 : newPageSize;
            _pageSizeRender = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Starts the tree list with no expanded rows.
    /// </summary>
    static void OnStateInit(TreeListStateEventArgs<ITmsTreeItem> args)
    {
        args.TreeListState.ExpandedItems = new List<ITmsTreeItem>();
    }

    /// <summary>
    /// Rebuilds both top nodes in place. Channels come from TmsApi, and each channel's Rtu children
    /// are fetched one channel at a time; then one list node is added per saved user-list key.
    /// Without a live connection nothing changes, and a null channel result leaves both categories
    /// empty.
    /// </summary>
    private async Task UpdateRoot()
    {
        if (_tmsConn?.IsConnected != true)
        {
            return;
        }

        _loadingTree = true;

        _structureTree.Children.Clear();
        _customLists.Children.Clear();

        var structureChannels = await _tmsConn.TmsApi.GetTmTreeChannels();

        if (structureChannels == null)
        {
            _loadingTree = false;
            return;
        }

        // ToList materializes the items, so the children added by UpdateRtus stay on the same
        // objects that go into the tree.
        var channelItems = structureChannels.Select(x => new ChannelTreeItem { Channel = x }).ToList();

        foreach (var item in channelItems)
        {
            await UpdateRtus(item);
        }

        _structureTree.Children.AddRange(channelItems);

        _customLists.Children.AddRange(_currentContext.UserLists.Select(x => new CustomListItem(x.Key)));

        _loadingTree = false;
    }

    /// <summary>
    /// A null result leaves the channel without children, and ExpandCollapseTreeItem then ignores
    /// double clicks on it.
    /// </summary>
    private async Task UpdateRtus(ChannelTreeItem channelTreeItem)
    {
        if (_tmsConn == null)
        {
            return;
        }

        var rtuStructureResult = await _tmsConn.TmsApi.GetTmTreeRtus(channelTreeItem.Channel.ChannelId);

        if (rtuStructureResult is not null)
        {
            channelTreeItem.Children.AddRange(rtuStructureResult.Select(x => new RtuTreeItem { Rtu = x }));
        }
    }

    /// <summary>
    /// Fetches tags of the kind in _selectedTmType for the selected Rtu item. Any other selection,
    /// no connection, an unknown kind or a null API result gives an empty sequence.
    /// </summary>
    private async Task<IEnumerable<TmTag>> GetRtuTags()
    {
        if (_selectedTreeItem is not RtuTreeItem rtuItem || _tmsConn == null)
        {
            return Enumerable.Empty<TmTag>();
        }

        IReadOnlyCollection<TmTag>? TagResult;

        switch (_selectedTmType)
        {
            case TmType.Status:
                TagResult = await _tmsConn.TmsApi
                    .GetTmTreeStatuses(rtuItem.Rtu.ChannelId, rtuItem.Rtu.RtuId);
                break;
            case TmType.Analog:
                TagResult = await _tmsConn.TmsApi
                    .GetTmTreeAnalogs(rtuItem.Rtu.ChannelId, rtuItem.Rtu.RtuId);
                break;
            case TmType.Accum:
                TagResult = await _tmsConn.TmsApi
                    .GetTmTreeAccums(rtuItem.Rtu.ChannelId, rtuItem.Rtu.RtuId);
                break;
            default:
                TagResult = null;
                break;
        }

        return TagResult ?? Enumerable.Empty<TmTag>();
    }

    /// <summary>
    /// Turns each saved address string of the list into a fresh tag; strings that TmAddr.TryParse
    /// rejects are skipped.
    /// </summary>
    private IEnumerable<TmTag> GetUserListTags(string key)
    {
        List<TmTag> result = new();

        foreach (string addr in _currentContext.UserLists[key])
        {
            if (TmAddr.TryParse(addr, out TmAddr tmAddr) == false)
            {
                continue;
            }

            result.Add(TmTag.Create(tmAddr));
        }

        return result;
    }

    /// <summary>
    /// Called each second by the update service and directly on a kind toggle. It builds the tag
    /// list for the selection and refreshes values in one batch per kind, run in parallel with a
    /// refresh of the selected tag. For a user list it drops addresses whose tags did not
    /// initialize. The grid data is swapped only when the list changed.
    /// </summary>
    private async Task UpdateGridTags()
    {
        if (_selectedTreeItem is null)
        {
            return;
        }

        // User lists resolve locally from saved addresses; every other selection goes through
        // GetRtuTags, which returns empty for anything but an Rtu item.
        IEnumerable<TmTag> tags = _selectedTreeItem switch
        {
            CustomListItem => GetUserListTags(_selectedTreeItem.Title!),
            _ => await GetRtuTags(),
        };

        // ToList enumerates once, so the same tag objects are updated, compared and shown.
        List<TmTag> tagList = tags.ToList();

        if (_tmsConn?.IsConnected is true)
        {
            List<TmStatus> statuses = new();
            List<TmAnalog> analogs = new();
            List<TmAccum> accums = new();

            foreach (TmTag tag in tagList)
            {
                switch (tag)
                {
                    case TmStatus s:
                        statuses.Add(s);
                        break;
                    case TmAnalog a:
                        analogs.Add(a);
                        break;
                    case TmAccum c:
                        accums.Add(c);
                        break;
                    default:
                        // Inside this switch, continue moves to the next tag just as break would.
                        continue;
                }
            }

            List<Task> updateTasks = new();
            // One batch task per kind that is present; kinds with no tags make no call.
            if (statuses.Any()) updateTasks.Add(_tmsConn.TmsApi.UpdateStatusesExplicitly(statuses, false));
            if (analogs.Any()) updateTasks.Add(_tmsConn.TmsApi.UpdateAnalogsExplicitly(analogs, 0, 0, false));
            if (accums.Any()) updateTasks.Add(_tmsConn.TmsApi.UpdateAccumsExplicitly(accums, 0, false));

            if (_selectedTag is not null)
            {
                // The selected tag is refreshed through UpdateTag, which also reloads its
                // properties.
                updateTasks.Add(UpdateTag(_selectedTag));
            }

            await Task.WhenAll(updateTasks);

            // Remove tags that could not be initialized from the user list
            if (_selectedTreeItem is CustomListItem)
            {
                // Example: a list holds "a" and "b", and only the tag for "b" has IsInit true
                // after the update. Then "a" is removed from the saved list, and this tick's grid
                // data still contains both. The strings use the same interpolation as when they
                // were stored, so Remove finds them.
                List<string> invalidTags = tagList
                    .Where(x => x.IsInit == false)
                    .Select(x => $"{x.TmAddr}")
                    .ToList();

                if (_currentContext.UserLists.TryGetValue(_selectedTreeItem.Title!, out List<string>? ctxList))
                {
                    invalidTags.ForEach(x => ctxList.Remove(x));
                    // Saves on every tick while a user list is selected, whether or not anything
                    // was removed.
                    await UserContext.SaveContext();
                }
            }
        }


        // When the new list equals the current one element by element, the grid keeps its data and
        // is not rebound.
        if (_currentTags.SequenceEqual(tagList))
        {
            return;
        }

        // Waits for any UpdateTag in progress, such as one from the properties panel, before the
        // list is swapped.
        await _semaphore.WaitAsync();

        try
        {
            _currentTags = tagList;
        }
        finally
        {
            _semaphore.Release();
        }

        _gridRef?.Rebind();
    }

    /// <summary>
    /// Refreshes one tag's value by its kind and then its properties, under the semaphore. Any
    /// exception ends the call without the grid rebind; success rebinds the grid. Also serves as
    /// the properties panel's update request handler.
    /// </summary>
    private async Task UpdateTag(TmTag tag)
    {
        if (_tmsConn is null)
        {
            return;
        }

        await _semaphore.WaitAsync();

        try
        {
            switch (tag)
            {
                case TmStatus s:
                    await _tmsConn.TmsApi.UpdateStatusExplicitly(s, false);
                    break;
                case TmAnalog a:
                    await _tmsConn.TmsApi.UpdateAnalogExplicitly(a, 0, 0, false);
                    break;
                case TmAccum c:
                    await _tmsConn.TmsApi.UpdateAccumExplicitly(c, 0, false);
                    break;
            }

            // update tag properties like name, note etc.
            await _tmsConn.TmsApi.UpdateTagProperties(tag);
        }
        catch
        {
            return;
        }
        finally
        {
            _semaphore.Release();
        }

        _gridRef?.Rebind();
    }

    #region UserLists

    /// <summary>
    /// The choice list from PrepareSelectModel maps index 0 to a new list and index n to the n-th
    /// existing list that lacks this tag. A new list starts with the tag as its only address and
    /// gets a tree node. Otherwise the address is appended to the chosen list, and in both cases
    /// the context is saved.
    /// </summary>
    private async Task AddToUserList(TmTag tag)
    {
        (bool ok, int result) = await PopupService.SelectAsync(PrepareSelectModel(tag));

        if (ok is not true)
        {
            return;
        }

        string tagAddr = $"{tag.TmAddr}";

        string? itemTitle;

        if (result == 0)
        {
            (ok, itemTitle) = await HandleTitleInput();

            if (ok is not true)
            {
                return;
            }

            if (_currentContext.UserLists.TryAdd(itemTitle, new List<string> { tagAddr }) is not true)
            {
                PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_UserListExists, itemTitle));
                return;
            }

            _customLists.Children.Add(new CustomListItem(itemTitle));

            PopupService.ShowToast(string.Format(L.TmsMonitor__Message_TagAddedToNewList, tag.Name, itemTitle));

            await UserContext.SaveContext();

            _treeRef?.Rebind();

            return;
        }

        // Repeats the filter of PrepareSelectModel so the indices line up. Example: lists A, B and
        // C, where B already holds the tag, give options [new, A, C]; result 2 maps to
        // ElementAt(1) of [A, C], which is C.
        itemTitle = _customLists.Children
            .Where(x => _currentContext.UserLists.TryGetValue(x.Title!, out var lst) && lst.Contains(tagAddr) is false)
            .ElementAt(result - 1).Title!;

        // Shows an error toast instead of adding when the chosen list is missing from the context
        // or already holds the address.
        if (_currentContext.UserLists.TryGetValue(itemTitle, out List<string>? tagAddrList) is false)
        {
            PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_TagNotAdded, tag.Name, itemTitle));
            return;
        }

        if (tagAddrList.Contains(tagAddr))
        {
            PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_TagAlreadyAdded, tag.Name, itemTitle));
            return;
        }

        tagAddrList.Add(tagAddr);

        await UserContext.SaveContext();

        PopupService.ShowToast(string.Format(L.TmsMonitor__Message_TagAdded, tag.Name, itemTitle));
    }

    /// <summary>
    /// AddToUserList relies on this order: the new-list entry first, then existing lists in tree
    /// order, leaving out lists that already hold the tag's address.
    /// </summary>
    private SelectDialogModel PrepareSelectModel(TmTag tag)
    {
        List<string> options = new List<string> { L.TmsMonitor__Selector_NewList };

        foreach (var child in _customLists.Children)
        {
            if (_currentContext.UserLists.TryGetValue(child.Title!, out var lst)
                && lst.Contains($"{tag.TmAddr}") is false)
            {
                options.Add(child.Title!);
            }
        }

        return new SelectDialogModel(L.TmsMonitor__Dialog_SelectList, L.Button__Select, options);
    }

    /// <summary>
    /// After confirmation, removes the tag's address from the named list and clears the selected
    /// tag; a missing list gives an error toast. The address string is formed as in AddToUserList,
    /// so it matches the stored entry.
    /// </summary>
    private async Task RemoveFromUserList(RemoveFromListArgs args)
    {
        var ok = await PopupService.ConfirmAsync(new ConfirmDialogModel(L.TmsMonitor_ConfirmTagDelete, L.Button__Delete, args.Tag.Name));

        if (ok is not true)
        {
            return;
        }

        if (_currentContext.UserLists.TryGetValue(args.ListName, out var tagList) is false)
        {
            PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_TagNotRemoved, args.Tag.Name, args.ListName));
            return;
        }

        string tagAddr = $"{args.Tag.TmAddr}";

        if (tagList.Contains(tagAddr))
        {
            tagList.Remove(tagAddr);
        }

        _selectedTag = null;
        PopupService.ShowToast(string.Format(L.TmsMonitor__Message_TagRemoved, args.Tag.Name, args.ListName));
    }

    /// <summary>
    /// Creates an empty list named through HandleTitleInput, adds its tree node, saves the context
    /// and rebinds the tree; TryAdd still rejects a duplicate name with an error toast.
    /// </summary>
    private async Task AddUserList()
    {
        (bool ok, string newTitle) = await HandleTitleInput();

        if (ok is not true)
        {
            return;
        }

        if (_currentContext.UserLists.TryAdd(newTitle, new List<string>()) is not true)
        {
            PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_UserListExists, newTitle));
            return;
        }

        _customLists.Children.Add(new CustomListItem(newTitle));

        await UserContext.SaveContext();

        _treeRef?.Rebind();

        PopupService.ShowToast(string.Format(L.TmsMonitor__Message_UserListCreated, newTitle));
    }

    /// <summary>
    /// After confirmation, removes the list from the saved context and its node from the tree,
    /// clears the selection and grid, and sets _listDeleted for OnRowSelected.
    /// </summary>
    private async Task DeleteUserList(string name)
    {
        var ok = await PopupService.ConfirmAsync(new ConfirmDialogModel(L.TmsMonitor_ConfirmListDelete, L.Button__Delete, name));

        if (ok is not true)
        {
            return;
        }

        if (_currentContext.UserLists.ContainsKey(name))
        {
            _currentContext.UserLists.Remove(name);
            await UserContext.SaveContext();
        }

        var key = _customLists.Children.FirstOrDefault(x => name == x.Title);
        if (key != null)
        {
            _customLists.Children.Remove(key);
            _treeRef?.Rebind();
        }

        ClearSelections();
        _listDeleted = true;
        PopupService.ShowToast(string.Format(L.TmsMonitor__Message_ListDeleted, name));
    }

    /// <summary>
    /// Prompts with the current name, then moves the saved addresses to the new key and retitles
    /// the existing tree node instead of replacing it. A failed lookup ends the method without
    /// saving.
    /// </summary>
    private async Task RenameUserList(string name)
    {
        (bool ok, string title) = await HandleTitleInput(name);

        if (ok is not true)
        {
            return;
        }

        var item = _customLists.Children.SingleOrDefault(x => x.Title == name);

        if (item is not CustomListItem customItem)
        {
            return;
        }

        // Remove with an out parameter hands over the address list, which is added again under the
        // new title below.
        if (_currentContext.UserLists.Remove(name, out var tags) is false)
        {
            return;
        }

        customItem.SetTitle(title);

        if (_currentContext.UserLists.TryAdd(title, tags) is false)
        {
            return;
        }

        await UserContext.SaveContext();
    }

    /// <summary>
    /// Repeats the prompt until the entered name is not a key of UserLists, or until the dialog is
    /// cancelled, which returns (false, ""). The parameter is overwritten with the last entry, so a
    /// retry passes it back in. Example: entering an existing "Main" shows an error and reopens the
    /// prompt with "Main".
    /// </summary>
    private async Task<(bool ok, string title)> HandleTitleInput(string placeholder = "")
    {
        bool exists;

        do
        {
            (var ok, placeholder) = await PopupService.PromptAsync(
                new PromptDialogModel(L.TmsMonitor__Dialog_EnterNewName, L.Button__Add, placeholder, PromptDialogModel.PromptType.Text));

            exists = _currentContext.UserLists.ContainsKey(placeholder);

            if (ok is not true)
            {
                return (false, string.Empty);
            }

            if (exists)
            {
                PopupService.ShowToastError(string.Format(L.TmsMonitor__Error_UserListExists, placeholder));
            }
        } while (exists);

        return (true, placeholder);
    }
    #endregion

    /// <summary>
    /// Follows the master service state. When it runs, the pipe is reconnected and the tree
    /// reloaded on the renderer's context. When it stops, the connection is dropped, so
    /// BuildRenderTree shows the no-connection view. A render is requested in both cases.
    /// </summary>
    private async Task OnMasterServiceStateChange(MasterServiceStateChanged _)
    {
        if (OikConn.MasterServiceIsRunning)
        {
            await OikConn.AddTmsConnection(PipeName);
            _tmsConn = OikConn.GetTmsConnection(PipeName);
            await InvokeAsync(UpdateRoot);
        }
        else
        {
            OikConn.RemoveTmsConnection(PipeName);
            _tmsConn = null;
        }

        await InvokeAsync(StateHasChanged);
    }

    TelerikSplitter? _verticalSplitter;

    /// <summary>
    /// Bound to the outer splitter (Horizontal orientation, tree beside content); stores its pane
    /// state in the context and saves it.
    /// </summary>
    private async Task OnVerticalResize()
    {
        if (_verticalSplitter != null)
        {
            _currentContext.VerticalSplitterState = _verticalSplitter.GetState();
            await UserContext.SaveContext();
        }
    }

    TelerikSplitter? _horizontalSplitter;

    /// <summary>
    /// Bound to the inner splitter built in BuildContent; stores its pane state in the context and
    /// saves it.
    /// </summary>
    private async Task OnHorizontalResize()
    {
        if (_horizontalSplitter != null)
        {
            _currentContext.HorizontalSplitterState = _horizontalSplitter.GetState();
            await UserContext.SaveContext();
        }
    }

    /// <summary>
    /// Switches the tag kind: stops polling, drops the selected tag, and points the trace at the
    /// selected Rtu with the new kind. It then reloads the grid at once and restarts polling.
    /// </summary>
    private async Task OnToggleSelectedTmType(TmType newType)
    {
        _selectedTmType = newType;

        await StopUpdateService();

        _selectedTag = null;

        // Update trace options in case of selected RTU
        if (_selectedTreeItem is RtuTreeItem item)
        {
            _traceOptions = new TmsTraceOptions
            {
                Ch = item.Rtu.ChannelId,
                Rtu = item.RtuId,
                Type = newType,
                Title = item.Title
            };
        }

        await UpdateGridTags();

        _updateService?.Start();
    }

    /// <summary>
    /// Opens the retro dialog; the VisibleChanged callback in BuildRenderTree closes it.
    /// </summary>
    private void OnOpenTableRequest()
    {
        _retroIsOpen = true;
    }

    /// <summary>
    /// Handles a single click on any tree row. Polling stops and the grid returns to page 1 first.
    /// A list or Rtu item becomes the selection and polling restarts. A category or channel row
    /// clears the selection only when the grid has tags, and polling stays stopped.
    /// </summary>
    private async Task OnRowSelected(TreeListRowClickEventArgs args)
    {
        await StopUpdateService();

        _gridRef?.SetCurrentPage(1);
        _selectedTag = null;

        switch (args.Item)
        {
            case CustomListItem selectedItem:
                if (_listDeleted)
                {
                    _listDeleted = false;
                    return;
                }
                _selectedTreeItem = selectedItem;
                _traceOptions = null;
                break;
            case RtuTreeItem item:
                _selectedTreeItem = item;
                _traceOptions = new TmsTraceOptions()
                {
                    Title = item.Title,
                    Ch = item.Rtu.ChannelId,
                    Rtu = item.RtuId,
                    Type = _selectedTmType
                };
                break;
            default:
                if (!_currentTags.Any())
                {
                    return;
                }

                ClearSelections();
                return;
        }

        _updateService?.Start();
    }

    /// <summary>
    /// Only the first selected tag counts. A selection that leaves no tag sets _selectedTag to null
    /// but keeps the last trace options.
    /// </summary>
    private void OnGridSelectionChanged(IEnumerable<TmTag> tags)
    {
        TmTag? tmTag = tags.FirstOrDefault();

        if (tmTag == _selectedTag)
        {
            return;
        }

        _selectedTag = tmTag;

        if (_selectedTag is not null)
        {
            _traceOptions = new TmsTraceOptions
            {
                Title = _selectedTag.Name,
                Ch = _selectedTag.TmAddr.Ch,
                Rtu = _selectedTag.TmAddr.Rtu,
                Point = _selectedTag.TmAddr.Point,
                Type = _selectedTag.Type
            };
        }

        StateHasChanged();
    }

    private void OnWindowResized(WindowResizedEvent _)
    {
        StateHasChanged();
    }

    /// <summary>
    /// Pages over _currentTags. Page is 1-based, so with PageSize 10 and Page 3 it skips 20 and
    /// takes items 21 to 30. Properties are refreshed one call at a time for that page's tags only,
    /// and Total reports the full count.
    /// </summary>
    private async Task OnTagGridDataRead(GridReadEventArgs obj)
    {
        if (!_currentTags.Any())
        {
            obj.Data = _currentTags;
            obj.Total = 0;
            return;
        }

        int skip = obj.Request.Page;
        int take = obj.Request.PageSize;
        var pageTags = _currentTags.Skip(take * (skip - 1)).Take(take).ToList();

        if (_tmsConn?.IsConnected is true)
        {
            foreach (var tag in pageTags)
            {
                await _tmsConn.TmsApi.UpdateTagProperties(tag);
            }
        }

        obj.Data = pageTags;
        obj.Total = _currentTags.Count;
    }

    /// <summary>
    /// Runs on the UI context: stops polling, rebuilds the tree, clears the selection and shows a
    /// toast; polling stays stopped until a row is selected again.
    /// </summary>
    private async Task OnConfigurationChange(TmConfigurationChanged _)
    {
        await StopUpdateService();

        await UpdateRoot();

        ClearSelections();
        PopupService
            .ShowToast(L.TmsMonitor__Message_ConfigChanged);

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A double click toggles a row's expansion by editing the tree list state; rows without
    /// children are ignored. TryGetValue on the HashSet finds the stored instance equal to the
    /// clicked item so that instance is removed.
    /// </summary>
    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
        if (_treeRef is null || args.Item is not ITmsTreeItem item || item.Children.Any() is false)
        {
            return;
        }

        var state = _treeRef.GetState();

        var expandedItems = new HashSet<ITmsTreeItem>(state.ExpandedItems);

        if (expandedItems.TryGetValue(item, out ITmsTreeItem? val))
        {
            expandedItems.Remove(val);
        }
        else
        {
            expandedItems.Add(item);
        }

        state.ExpandedItems = expandedItems;
        await _treeRef.SetStateAsync(state);
        args.ShouldRender = true;
    }

    /// <summary>
    /// Leaves _selectedTag unchanged.
    /// </summary>
    private void ClearSelections()
    {
        _selectedTreeItem = null;
        _traceOptions = null;
        _currentTags.Clear();
        _gridRef?.Rebind();
    }

    /// <summary>
    /// Awaits the service's stop; does nothing when the service was never created.
    /// </summary>
    private async Task StopUpdateService()
    {
        if (_updateService is not null)
        {
            await _updateService.StopAsync();
        }
    }

    /// <summary>
    /// Undoes the OnInitialized subscriptions, removes this pipe's connection and disposes the
    /// semaphore; the update service is disposed only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        EventBus.Unsubscribe<WindowResizedEvent>(OnWindowResized);
        EventBus.Unsubscribe<MasterServiceStateChanged>(OnMasterServiceStateChange);
        EventBus.UnsubscribeUiContext<TmConfigurationChanged>(OnConfigurationChange);
        OikConn.RemoveTmsConnection(PipeName);

        _semaphore.Dispose();

        if (disposing)
        {
            _updateService?.Dispose();
        }
    }

    /// <summary>
    /// Disposes the update service asynchronously when it exists.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        if (_updateService is not null)
        {
            await _updateService.DisposeAsync();
        }
    }

    /// <summary>
    /// Renders one of three states: the loader while the tree loads, an error view when there is no
    /// connected pipe, or the split layout. The split layout is followed by the retro dialog, the
    /// service-data dialog and the context menu. Sequence numbers are fixed per call site, as the
    /// renderer's diffing expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_loadingTree)
        {
            builder.OpenComponent<Loader>(0);
            builder.AddComponentParameter(1, "Text", L.TmsMonitor__LoaderText);
            builder.CloseComponent();
            return;
        }

        if (_tmsConn == null || !_tmsConn.IsConnected)
        {
            builder.OpenComponent<ErrorPipeNoConnection>(2);
            builder.AddComponentParameter(3, "PipeName", PipeName);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<TelerikSplitter>(4);
        builder.AddComponentParameter(5, "Orientation", SplitterOrientation.Horizontal);
        builder.AddComponentParameter(6, "OnResize",
            EventCallback.Factory.Create<SplitterResizeEventArgs>(this, OnVerticalResize));
        builder.AddComponentParameter(7, "SplitterPanes", (RenderFragment)(panes =>
        {
            panes.OpenComponent<SplitterPane>(0);
            panes.AddComponentParameter(1, "Size", "15%");
            panes.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildTree);
            panes.CloseComponent();

            panes.OpenComponent<SplitterPane>(3);
            panes.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildContent);
            panes.CloseComponent();
        }));
        // The captured splitter lets OnVerticalResize read its state and OnAfterRenderAsync
        // restore it.
        builder.AddComponentReferenceCapture(8, value => _verticalSplitter = (TelerikSplitter)value);
        builder.CloseComponent();

        builder.OpenComponent<TmsMonitorRetro>(9);
        builder.AddComponentParameter(10, "PipeName", PipeName);
        // Visible pairs with the VisibleChanged callback below, which writes the dialog's state
        // back to the field.
        builder.AddComponentParameter(11, "TmTag", _selectedTag);
        builder.AddComponentParameter(12, "Visible", _retroIsOpen);
        builder.AddComponentParameter(13, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { _retroIsOpen = value; }));
        builder.CloseComponent();

        builder.OpenComponent<TmTagServiceData>(14);
        builder.AddComponentParameter(15, "Tag", _selectedTag);
        builder.AddComponentParameter(16, "Visible", _showServiceData);
        builder.AddComponentParameter(17, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => { _showServiceData = value; }));
        builder.CloseComponent();

        builder.OpenComponent<TelerikContextMenu<ContextMenuItem>>(18);
        builder.AddComponentParameter(19, "Data", _menuItems);
        builder.AddComponentParameter(20, "TextField", "Text");
        builder.AddComponentParameter(21, "OnClick",
            EventCallback.Factory.Create<ContextMenuItem>(this, OnMenuItemClickHandler));
        builder.AddComponentReferenceCapture(22, value => _menuRef = (TelerikContextMenu<ContextMenuItem>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Tree list over Root that reads children from the Children property; a single click selects a
    /// row, and a double click toggles its expansion. The first column shows each item's Id in
    /// secondary text before its title. The second column shows a menu button only on user-list
    /// nodes, wired to OnMenuClick for that node.
    /// </summary>
    private void BuildTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikTreeList<ITmsTreeItem>>(0);
        builder.AddComponentParameter(1, "Data", Root);
        builder.AddComponentParameter(2, "OnStateInit",
            EventCallback.Factory.Create<TreeListStateEventArgs<ITmsTreeItem>>(this, OnStateInit));
        builder.AddComponentParameter(3, "SelectionMode", TreeListSelectionMode.Single);
        builder.AddComponentParameter(4, "OnRowClick",
            EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, OnRowSelected));
        builder.AddComponentParameter(5, "OnRowDoubleClick",
            EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, ExpandCollapseTreeItem));
        builder.AddComponentParameter(6, "ItemsField", "Children");
        builder.AddComponentParameter(7, "Class", "grid-no-headers if-tree");
        builder.AddComponentParameter(8, "TreeListColumns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<TreeListColumn>(0);
            columns.AddComponentParameter(1, "Field", "Title");
            columns.AddComponentParameter(2, "Expandable", true);
            columns.AddComponentParameter(3, "Template", (RenderFragment<object>)(context => cell =>
            {
                if (context is ITmsTreeItem item)
                {
                    cell.OpenComponent<SecondaryText>(0);
                    cell.AddComponentParameter(1, "class", "mr-2");
                    cell.AddComponentParameter(2, "ChildContent",
                        (RenderFragment)(text => text.AddContent(0, item.Id)));
                    cell.CloseComponent();

                    cell.OpenElement(3, "span");
                    cell.AddContent(4, item.Title);
                    cell.CloseElement();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<TreeListColumn>(5);
            columns.AddComponentParameter(6, "Width", "80px");
            columns.AddComponentParameter(7, "Template", (RenderFragment<object>)(context => cell =>
            {
                if (context is ICustomList customList)
                {
                    cell.OpenComponent<ButtonFlatMenu>(0);
                    cell.AddComponentParameter(1, "OnMenuClick",
                        EventCallback.Factory.Create<ButtonFlatMenuClickedArgs>(this,
                            args => OnMenuClick(customList, args)));
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(9, value => _treeRef = (TelerikTreeList<ITmsTreeItem>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Inner splitter: the top pane (80%) holds the tag grid beside the properties panel, and the
    /// bottom pane holds the trace view fed by _traceOptions.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikSplitter>(0);
        builder.AddComponentParameter(1, "Orientation", SplitterOrientation.Vertical);
        builder.AddComponentParameter(2, "Height", "100%");
        builder.AddComponentParameter(3, "OnResize",
            EventCallback.Factory.Create<SplitterResizeEventArgs>(this, OnHorizontalResize));
        builder.AddComponentParameter(4, "SplitterPanes", (RenderFragment)(panes =>
        {
            panes.OpenComponent<SplitterPane>(0);
            panes.AddComponentParameter(1, "Size", "80%");
            panes.AddComponentParameter(2, "ChildContent", (RenderFragment)(pane =>
            {
                pane.OpenComponent<BasicPane>(0);
                pane.AddComponentParameter(1, "ChildContent", (RenderFragment)(basic =>
                {
                    basic.OpenComponent<MainPaneCenter>(0);
                    basic.AddComponentParameter(1, "class", "mr-4");
                    basic.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildTags);
                    basic.CloseComponent();

                    basic.OpenComponent<MainPaneRight>(3);
                    basic.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildTagProperties);
                    basic.CloseComponent();
                }));
                pane.CloseComponent();
            }));
            panes.CloseComponent();

            panes.OpenComponent<SplitterPane>(3);
            panes.AddComponentParameter(4, "ChildContent", (RenderFragment)(pane =>
            {
                pane.OpenComponent<BasicPane>(0);
                pane.AddComponentParameter(1, "class", "overflow-hidden");
                pane.AddComponentParameter(2, "ChildContent", (RenderFragment)(basic =>
                {
                    basic.OpenComponent<TmsMonitorTrace>(0);
                    basic.AddComponentParameter(1, "PipeName", PipeName);
                    basic.AddComponentParameter(2, "Options", _traceOptions);
                    basic.CloseComponent();
                }));
                pane.CloseComponent();
            }));
            panes.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(5, value => _horizontalSplitter = (TelerikSplitter)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// With no selected tree item it renders a placeholder, so _gridRef is not captured then.
    /// Otherwise the grid component receives callbacks for kind toggles, data reads and selection.
    /// </summary>
    private void BuildTags(RenderTreeBuilder builder)
    {
        if (_selectedTreeItem == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex w-full bg-grid-bg h-8 text-toggle-active-bg items-center justify-center");
            builder.OpenElement(2, "span");
            builder.AddContent(3, L.TmsMonitor__RtuNotSelected);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<TmsMonitorTags>(4);
        builder.AddComponentParameter(5, "TreeItem", _selectedTreeItem);
        builder.AddComponentParameter(6, "SelectedTmType", _selectedTmType);
        builder.AddComponentParameter(7, "OnTmTypeSelected",
            EventCallback.Factory.Create<TmType>(this, OnToggleSelectedTmType));
        builder.AddComponentParameter(8, "OnGridDataRead",
            EventCallback.Factory.Create<GridReadEventArgs>(this, OnTagGridDataRead));
        builder.AddComponentParameter(9, "OnGridSelectionChanged",
            EventCallback.Factory.Create<IEnumerable<TmTag>>(this, OnGridSelectionChanged));
        builder.AddComponentReferenceCapture(10, value => _gridRef = (TmsMonitorTags)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks the properties panel by the selected tag's runtime type, and renders nothing without a
    /// selected tag. Each branch opens at its own sequence number (0, 10, 20), and the shared
    /// parameters use 2 to 8 inside whichever component is open.
    /// </summary>
    private void BuildTagProperties(RenderTreeBuilder builder)
    {
        switch (_selectedTag)
        {
            case TmStatus status:
                builder.OpenComponent<TmStatusProperties>(0);
                builder.AddComponentParameter(1, "TmStatus", status);
                AddTagPropertiesParameters(builder);
                builder.CloseComponent();
                break;
            case TmAnalog analog:
                builder.OpenComponent<TmAnalogProperties>(10);
                builder.AddComponentParameter(11, "TmAnalog", analog);
                AddTagPropertiesParameters(builder);
                builder.CloseComponent();
                break;
            case TmAccum accum:
                builder.OpenComponent<TmAccumProperties>(20);
                builder.AddComponentParameter(21, "TmAccum", accum);
                AddTagPropertiesParameters(builder);
                builder.CloseComponent();
                break;
        }
    }

    /// <summary>
    /// Callbacks shared by all three panels; UserListName is null unless a user list is selected.
    /// </summary>
    private void AddTagPropertiesParameters(RenderTreeBuilder builder)
    {
        builder.AddComponentParameter(2, "PipeName", PipeName);
        builder.AddComponentParameter(3, "UserListName", UserListName);
        builder.AddComponentParameter(4, "OnUpdateRequest",
            EventCallback.Factory.Create<TmTag>(this, UpdateTag));
        builder.AddComponentParameter(5, "OnOpenRetroRequest",
            EventCallback.Factory.Create(this, OnOpenTableRequest));
        builder.AddComponentParameter(6, "OnAddToUserListRequested",
            EventCallback.Factory.Create<TmTag>(this, AddToUserList));
        builder.AddComponentParameter(7, "OnRemoveFromUserListRequested",
            EventCallback.Factory.Create<RemoveFromListArgs>(this, RemoveFromUserList));
        builder.AddComponentParameter(8, "ServiceDataClicked",
            EventCallback.Factory.Create(this, () => { _showServiceData = true; }));
    }

    /// <summary>
    /// Base menu entry: OnMenuItemClickHandler chooses the action by subclass alone, and Node is
    /// the list node the menu was opened for.
    /// </summary>
    private class ContextMenuItem
    {
        public ICustomList? Node { get; init; }

        public string Text { get; init; } = string.Empty;
    }

    private class AddMenuItem : ContextMenuItem { }

    private class DeleteMenuItem : ContextMenuItem { }

    private class RenameMenuItem : ContextMenuItem { }

}
