/*
 * Code-behind for a Blazor page that shows the monitored servers as a tree list beside a trace log
 * for the selected tree item. On start it reads the per-user layout and builds the tree from
 * OikConn.TmServers. It rebuilds the tree whenever a TmServersChanged event arrives, and
 * RestoreState then re-finds the expanded and selected nodes by hash code. The trace and debug
 * switches stop any running server tracer and register a new one for the first selected item, and
 * the Refresh override pulls new log records into a capped list. A per-row context menu restarts
 * or stops server processes, and disposal unsubscribes from the event bus and stops the trace.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace Belbeno.Oik.Webadmin.Components;

public partial class ServersTreeTracer : OikPage
{
    private TelerikContextMenu<ContextMenuItem> _menuRef = null!;
    private IEnumerable<TraceTreeItemPresentation> _traceItems = Enumerable.Empty<TraceTreeItemPresentation>();
    private IEnumerable<TraceTreeItemPresentation> _selectedItems = Enumerable.Empty<TraceTreeItemPresentation>();
    /// <summary>
    /// Holds the records shown in the log panel, oldest first; Trace appends to it and trims it to
    /// _maxTraceItems.
    /// </summary>
    private readonly List<TmServerLogRecord> _traceLog = new();
    /// <summary>
    /// Cap on kept log records: with 1000 and 1050 records after a poll, Trace removes the 50
    /// oldest from the front.
    /// </summary>
    private int _maxTraceItems = 1000;
    private string _searchString = "";
    private List<ContextMenuItem> _menuItems = new();
    private bool _traceEnabled;
    private bool _debugEnabled;
    private bool _expanded;
    private TelerikSplitter? _splitter;
    private TelerikTreeList<TraceTreeItemPresentation>? _serversTreeRef;

    private SplitterOrientation SplitterOrientation { get; set; } = SplitterOrientation.Vertical;


    [Inject] 
    public  IJsInterop JsInterop { get; set; } = null!;

    [Inject] 
    public IUserContext UserContext { get; set;} = null!;
    
    [Inject]
    public ILogger<ServersTreeTracer> Logger { get; set; } = null!;
    
    [Inject] 
    public IEventBus EventBus { get; set;} = null!;

    /// <summary>
    /// Shows the first selected item's display name followed by a slash, or the localized
    /// placeholder when nothing is selected.
    /// </summary>
    private string TraceText => _selectedItems.FirstOrDefault() is { } selected
                                    ? selected.DisplayName + "/"
                                    : L.ServersTreeTrace__NoComponentSelected;

    private ServerTreeContext _context = null!;
    protected override async Task OnInitializedAsync()
    {
        EnableRefreshes = true;

        _context = UserContext.ServerTreeContext;
        // The splitter orientation comes from the per-user context, so the layout a user chose is
        // reused.
        SplitterOrientation = _context.SplitterOrientation;
        
        EventBus.Subscribe<TmServersChanged>(HandleTmServesChange);
        // The tree is loaded here; its roots are expanded after the first render, when
        // _serversTreeRef is set.
        await ReloadServersTree();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Applies a saved splitter layout only if one exists, and only if the splitter
            // reference was set by the render.
            if (_context?.SplitterState != null)
            {
                _splitter?.SetState(_context.SplitterState);
            }

            // ExpandRoots expands whatever _traceItems holds, which OnInitializedAsync has loaded.
            await ExpandRoots();
        }

        // While tracing, each render scrolls the element with id "trace-end" into view so the
        // newest records stay visible.
        if (_traceEnabled)
        {
            await JsInterop.ScrollIntoView("trace-end");
        }
    }

    protected override async Task Refresh()
    {
        // Polling the trace is skipped unless an item is selected and tracing is switched on.
        if (!_selectedItems.Any() || !_traceEnabled)
        {
            return;
        }
        await Trace();
    }
    
    private async Task OnExpandClicked()
    {
        if (_expanded)
        {
            await CollapseAll();
        }
        else
        {
            await ExpandAll();
        }
        _expanded = !_expanded;
    }

    private async Task ExpandAll()
    {
        var serverRoot = _traceItems.FirstOrDefault();
        if (_serversTreeRef == null || serverRoot == null)
        {
            return;
        }
        var state = _serversTreeRef.GetState();
        // Marks as expanded every node with children under the first root item only; other roots
        // keep no expanded state.
        state.ExpandedItems = serverRoot.GetFlatDataWhere(x => x.HasChildren).ToList();
        await _serversTreeRef.SetStateAsync(state);
    }

    private async Task CollapseAll()
    {
        if (_serversTreeRef != null)
        {
            var state = _serversTreeRef.GetState();
            state.ExpandedItems = new List<TraceTreeItemPresentation>();
            await _serversTreeRef.SetStateAsync(state);
        }
    }

    private async Task TraceEnabledClick()
    {
        // A false flag means tracing was turned off: the server trace is stopped and debug is
        // cleared, since debug output needs an active tracer.
        if (!_traceEnabled)
        {
            await OikConn.CfsApi.StopTmServerTrace();
            _debugEnabled = false;
        }
        else
        {
            await RegisterTracer();
        }
    }

    private async Task DebugEnabledClick()
    {
        // The running tracer is stopped first so it can be registered again with the new debug
        // flag; turning debug on also forces tracing on.
        await OikConn.CfsApi.StopTmServerTrace();
        
        if (_debugEnabled)
        {
            _traceEnabled = true;
        }

        await RegisterTracer();
    }

    private void ClearTraceLog()
    {
        _traceLog.Clear();
    }

    private async Task OnTraceOptionsUpdated(ToolbarTraceOptionsChangedArgs args)
    {
        // Both flags are taken from the toolbar arguments before the tracer is stopped or
        // re-registered, so RegisterTracer sees the new debug value.
        _traceEnabled = args.Trace;
        _debugEnabled = args.ShowDebugMessages;

        if (!args.Trace)
        {
            await OikConn.CfsApi.StopTmServerTrace();
        }
        else
        {
            await RegisterTracer();
        }
    }

    /*
     * User handlers
     */
    private async Task OnSplitterResize()
    {
        if (_splitter != null)
        {
            // Every resize stores the splitter layout in the user context and saves it.
            _context!.SplitterState = _splitter.GetState();
            await UserContext.SaveContext();
        }
    }

    private async Task OnTreeSelectionChange(IEnumerable<TraceTreeItemPresentation> items)
    {
        _selectedItems = items;
        // The log is cleared on any selection change, even while tracing is off.
        ClearTraceLog();

        var selectedItem = _selectedItems.FirstOrDefault();
        if (selectedItem == null || !_traceEnabled)
        {
            return;
        }
        
        // Switches the server tracer to the newly selected item by stopping the old one and
        // registering again.
        await OikConn.CfsApi.StopTmServerTrace();
        await RegisterTracer();
    }

    private async Task UpdateFilter()
    {
        if (_serversTreeRef == null)
        {
            return;
        }
        
        var state = _serversTreeRef.GetState();
        // An empty search string removes the filter instead of filtering on an empty value.
        state.SearchFilter = String.IsNullOrEmpty(_searchString) ? null : CreateSearchFilter();
        await _serversTreeRef.SetStateAsync(state);
    }

    /*
     * Service handlers
     */
    private async Task HandleTmServesChange(TmServersChanged _)
    {
        await ReloadServersTree();
    }

    private async Task ReloadServersTree()
    {
        // Builds new presentation objects, so any earlier tree state points at old instances and
        // must be re-mapped in RestoreState.
        _traceItems = OikConn.TmServers
            .Select(server => new ServerTraceItemPresentation(server)).ToList();
        
        // Runs RestoreState through InvokeAsync so it executes on the component's dispatcher even
        // when reached from an event bus callback.
        await InvokeAsync(RestoreState);
    }

    private async Task OnMenuClick(TraceTreeItemPresentation node, ButtonFlatMenuClickedArgs obj)
    {
        // Menu items are built for each click and bound to the clicked node, then the menu opens
        // at the click position.
        _menuItems = GetMenuItems(node);
        await _menuRef.ShowAsync(obj.PositionX, obj.PositionY);
    }
    
    private static List<ContextMenuItem> GetMenuItems(TraceTreeItemPresentation node)
    {
        return new List<ContextMenuItem>
        {
            new RestartMenuItem { Node = node },
            new StopMenuItem { Node = node }
        };
    }

    private void OnMenuItemClickHandler(ContextMenuItem item)
    {
        // Dispatches on the concrete menu item type; any other type does nothing.
        switch (item)
        {
            case RestartMenuItem:
                RestartProcess(item.Node);
                break;
            case StopMenuItem:
                StopProcess(item.Node);
                break;
        }
    }

    /*
     * Logic
     */
    private async Task RegisterTracer()
    {
        var selectedItem = _selectedItems.FirstOrDefault();
        if (selectedItem == null)
        {
            return;
        }
        // Only the first selected item is traced, with the current debug flag.
        await OikConn.CfsApi.RegisterTmServerTracer(
            selectedItem.GetTraceDto(), 
            _debugEnabled,
            0);
    }

    private async Task Trace()
    {
        var logLines = await OikConn.CfsApi.TraceTmServerLogRecords();
        if (logLines == null)
        {
            return;
        }
        
        foreach (var record in logLines)
        {
            // Records whose message starts with '#' are not shown; records with an empty or null
            // message are kept.
            if (string.IsNullOrEmpty(record.Message) || record.Message[0] != '#')  
            {
                _traceLog.Add(record);
            }
        }

        if (_traceLog.Count > _maxTraceItems)
        {
            _traceLog.RemoveRange(0, _traceLog.Count - _maxTraceItems);
        }
    }
    
    private async Task RestoreState()
    {
        if (_serversTreeRef == null)
        {
            return;
        }
        
        var state = _serversTreeRef.GetState();
        if (state == null)
        {
            return;
        }
        
        // Expanded nodes are re-found across all roots by matching GetHashCode against the old
        // expanded items, because the old instances are no longer in the tree.
        var expandedItems = _traceItems
            .SelectMany(x => x.GetFlatDataWhere(y => state.ExpandedItems.Any(z => y.GetHashCode() == z.GetHashCode())));
        state.ExpandedItems = expandedItems.ToList();
        await _serversTreeRef.SetStateAsync(state);

        if (_selectedItems.Any())
        {
            var selectedItem = _selectedItems.First();
            // Re-maps the selection to the new instances by hash code; if no node matches, the
            // selection becomes empty. The result is a deferred query that is evaluated again each
            // time it is enumerated.
            _selectedItems = _traceItems.SelectMany(x => x.GetFlatDataWhere(y => y.GetHashCode() == selectedItem.GetHashCode()));
        }
    }

    private async Task ExpandRoots()
    {
        if (_serversTreeRef == null)
        {
            return;
        }
        
        var state = _serversTreeRef.GetState();
        // Replaces the expanded set with just the top-level items, so only the first level opens.
        state.ExpandedItems = _traceItems.ToList();
        await _serversTreeRef.SetStateAsync(state);
    }

    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
        // Rows without a children collection do nothing when clicked.
        if (_serversTreeRef == null || args.Item is not TraceTreeItemPresentation { Children: not null } item)
        {
            return;
        }
        
        var state = _serversTreeRef.GetState();
        var expandedItems = new HashSet<TraceTreeItemPresentation>(state.ExpandedItems);
            
        // The hash set uses the item's equality, so TryGetValue finds the stored instance equal to
        // the clicked one; removing it collapses the row, otherwise the row is added and expands.
        if (expandedItems.TryGetValue(item, out var oldItem))
        {
            expandedItems.Remove(oldItem);
        }
        else
        {
            expandedItems.Add(item);
        }

        state.ExpandedItems = expandedItems;
        await _serversTreeRef.SetStateAsync(state);
        // Asks for a re-render so the row click shows the new expanded state.
        args.ShouldRender = true;
    }

    /*
     * Context menu
     */
    private abstract class ContextMenuItem
    {
        /// <summary>
        /// The base label is empty; each subclass returns a localized label, and Node is the tree
        /// item the menu was opened for.
        /// </summary>
        public virtual string Text => string.Empty;
        public TraceTreeItemPresentation Node { get; init; } = null!;
    }

    private class RestartMenuItem : ContextMenuItem
    {
        public override string Text => L.ContextMenu__Restart;
    }

    private class StopMenuItem : ContextMenuItem
    {
        public override string Text => L.ContextMenu__Stop;
    }
    
    /*
     * Stop & restart processes
     */
    private void StopProcess(TraceTreeItemPresentation item)
    {
        // Only server items whose control is available can be stopped; any other item is ignored
        // without a message.
        if (item is not ServerTraceItemPresentation { ControlUnavailable: false } server)
        {
            return;
        }
        
        var myTraceDto = server.GetTraceDto();
        var result = OikConn.StopProcess(myTraceDto);
        
        // On failure the user sees a toast with the item's display name and the error message is
        // logged.
        if (result.Success)
        {
            return;
        }
        
        PopupService.ShowToastError(string.Format(L.Error__FailedToStopProcess, item.DisplayName));
        Logger.LogError("{methodName}: {error}", nameof(StopProcess), result.ErrorMessage);
    }

    private void RestartProcess(TraceTreeItemPresentation item)
    {
        // Same guard as StopProcess: only server items with control available are restarted.
        if (item is not ServerTraceItemPresentation { ControlUnavailable: false } server)
        {
            return;
        }
        
        var myTraceDto = server.GetTraceDto();
        var result = OikConn.RestartProcess(myTraceDto);
        
        if (result.Success)
        {
            return;
        }
        
        PopupService.ShowToastError(string.Format(L.Error__FailedToRestartProcess, item.DisplayName));
        Logger.LogError("{methodName}: {error}", nameof(RestartProcess), result.ErrorMessage);
    }
    
    /*
     * Search
     */
    private IFilterDescriptor CreateSearchFilter()
    {
        var orFilterDescriptor = new CompositeFilterDescriptor();
        
        // A single searched field combined under an OR composite, so adding another field name
        // widens the match to any field containing the search text.
        var searchFields = new List<string> { nameof(TraceTreeItemPresentation.Name) };
        var searchValue = _searchString;

        orFilterDescriptor.LogicalOperator = FilterCompositionLogicalOperator.Or;
        
        var filterDescriptors = searchFields.Select(field => new FilterDescriptor(field, FilterOperator.Contains, searchValue));

        foreach (var filterDescriptor in filterDescriptors)
        {
            // Declares the filtered member as a string, matching the Contains operator used on
            // Name.
            filterDescriptor.MemberType = typeof(string);
            orFilterDescriptor.FilterDescriptors.Add(filterDescriptor);
        }
        
        return orFilterDescriptor;
    }
    
    /*
     * Cleanup
     */
    protected override async ValueTask DisposeAsyncCore()
    {
        // Unsubscribing first keeps server changes from reloading the tree of a disposed page.
        EventBus.Unsubscribe<TmServersChanged>(HandleTmServesChange);
        
        // A failure to stop the trace is swallowed so the base disposal still runs.
        try
        {
            await OikConn.CfsApi.StopTmServerTrace();
        }
        catch
        {
            // ignored
        }

        await base.DisposeAsyncCore();
    }
}
