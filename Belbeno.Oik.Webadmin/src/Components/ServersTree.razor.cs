/*
 * Shows the monitored server processes and their users as a tree list and traces the log of the
 * selected item. Refresh rebuilds a flat list of items from the server info through
 * ReloadServersTree and RecurseFillServersTree, and keeps the existing item objects by id. It then
 * compares the first selected item with the last traced one. If the item changed, it stops the
 * trace and registers a new tracer when tracing is on; if not, it appends new records to a capped
 * log. The checkbox handlers clear _lastCurrentTraceItem so that the next Refresh re-registers the
 * tracer, and the splitter layout is saved to the user context and restored after the first
 * render.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.FontIcons;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Components.Panes;
using Belbeno.Oik.Webadmin.Extensions;

namespace Belbeno.Oik.Webadmin.Components
{
    public partial class ServersTree : OikPage
    {
        [Microsoft.AspNetCore.Components.Inject]
        private IStringLocalizer<MasterServiceLog> i_L10n_log { get; set; }
        
        /// <summary>
        /// Supplies the no-selection headline and the resource-state texts that replace server
        /// comments.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private IStringLocalizer<ServersTree> i_L10n { get; set; }

        /// <summary>
        /// Null means nothing is loaded yet or there is no connection; Refresh uses null to pick
        /// the first-load path, which collapses the tree, over the reload-and-rebind path.
        /// </summary>
        private List<ServersTreeItem>? _serversFlatData = null;
        /// <summary>
        /// Only the first selected item is traced.
        /// </summary>
        private IEnumerable<ServersTreeItem> SelectedItems { get; set; } = Enumerable.Empty<ServersTreeItem>();
        
        private readonly List<TmServerLogRecord> _traceLog = new();
        /// <summary>
        /// Once a fetch pushes the log past this count, the oldest records are removed first.
        /// </summary>
        private int _maxTraceItems = 1000;
        private ServersTreeItem? _currentTraceItem = null;
        /// <summary>
        /// A mismatch with _currentTraceItem makes Refresh restart the tracer; setting this to null
        /// forces a restart on the next Refresh.
        /// </summary>
        private ServersTreeItem? _lastCurrentTraceItem = null;
        
        private bool _traceEnabled = false;
        /// <summary>
        /// Debug implies trace: DebugEnabledClick turns trace on, and TraceEnabledClick clears
        /// debug whenever trace is off.
        /// </summary>
        private bool _debugEnabled = false;
        private SplitterOrientation SplitterOrientation { get; set; } = SplitterOrientation.Vertical;
        
        private Telerik.Blazor.Components.TelerikSplitter? _splitter;

        /// <summary>
        /// Set in OnInitializedAsync; the splitter handlers dereference it with !, so they depend
        /// on that having run first.
        /// </summary>
        private ServerTreeContext? _context;
        
        [Microsoft.AspNetCore.Components.Inject]
        public IJsInterop? JsInterop { get; set; }
        
        [Microsoft.AspNetCore.Components.Inject]
        public IUserContext? UserContext { get; set; }
        
        private Telerik.Blazor.Components.TelerikTreeList<ServersTreeItem>? ServersTreeListRef { get; set; }

        private string TraceHeadline
        {
            get
            {
                if (!SelectedItems.Any())
                {
                    return i_L10n["Message_NoComponentSelected"];
                }
                else
                {
                    var first = SelectedItems.First();
                    return $"{first.Title} {first.Comment}";
                }
            }
        }

        /// <summary>
        /// Runs once from OnInitializedAsync and on each later refresh. Order matters here: the
        /// tree is reloaded before the selection is read, and the tracer is switched before any
        /// records are pulled.
        /// </summary>
        protected override async Task Refresh()
        {
            // A zero CfId is treated as no connection; dropping the list makes the next connected
            // Refresh take the first-load path.
            if (OikConn.CfsApi.CfId == IntPtr.Zero)
            {
                _serversFlatData = null;
                return;
            }

            if (_serversFlatData != null)
            {
                var bOk = await ReloadServersTree(_serversFlatData).ConfigureAwait(false);
                // Rebind is marshalled through InvokeAsync because, after ConfigureAwait(false),
                // this code may no longer run on the renderer's context.
                if(bOk) await InvokeAsync(() => ServersTreeListRef?.Rebind()).ConfigureAwait(false);
            }
            else
            {
                _serversFlatData = new List<ServersTreeItem>();
                await ReloadServersTree(_serversFlatData).ConfigureAwait(false);
                
                // Only the first load collapses the tree; later reloads keep the user's expanded
                // state.
                await InvokeAsync(CollapseAllButTop).ConfigureAwait(false);
            }

            // Yields null when nothing is selected, and that also counts as a change from a traced
            // item.
            _currentTraceItem = SelectedItems.ElementAtOrDefault(0);
            if (_currentTraceItem != _lastCurrentTraceItem)
            {
                // The previous tracer is always stopped before a new one is registered, including
                // when the selection becomes empty.
                await OikConn.CfsApi.StopTmServerTrace().ConfigureAwait(false);
                _lastCurrentTraceItem = _currentTraceItem;
                if (_traceEnabled && _currentTraceItem != null && _currentTraceItem.TraceObject != null)
                {
                    await OikConn.CfsApi
                        .RegisterTmServerTracer(_currentTraceItem.TraceObject, _debugEnabled)
                        .ConfigureAwait(false);
                }
            }
            else if (_traceEnabled)
            {
                // Same item and tracing on: fetch the records gathered since the last call.
                var traceRecords = await OikConn.CfsApi.TraceTmServerLogRecords().ConfigureAwait(false);
                if (traceRecords != null)
                {
                    foreach (var record in traceRecords)
                    {
                        // Records whose message starts with '#' are never shown in the trace log;
                        // empty messages are kept, and the emptiness check comes first so [0]
                        // cannot throw.
                        if( string.IsNullOrEmpty(record.Message) || record.Message[0] != '#')
                            _traceLog.Add( record );
                    }

                    // Example: with 1030 records and a cap of 1000, RemoveRange(0, 30) drops the
                    // 30 oldest.
                    if (_traceLog.Count > _maxTraceItems)
                    {
                        _traceLog.RemoveRange(0, _traceLog.Count - _maxTraceItems);
                    }
                }
            }
            else
            {
                _currentTraceItem = null;
            }
        }

        /// <summary>
        /// Merges fresh server info into the given list in place. It returns true on every path,
        /// including when no server info comes back.
        /// </summary>
        private async Task<bool> ReloadServersTree(List<ServersTreeItem> tree)
        {
            var servers = await OikConn.CfsApi.GetTmServersInfo().ConfigureAwait(false);

            if (servers != null)
            {
                // The servers are read into a fresh list, so every server's children and users are
                // visited. Items whose server or user is gone are dropped; a known id keeps its
                // item, so the tree list's expanded and selected items still match it, and the item
                // takes the current values.
                var current = new List<ServersTreeItem>();
                RecurseFillServersTree( current, servers );
                // Drops items whose id no longer appears in the freshly built list.
                tree.RemoveAll(i => !current.Exists(c => c.Id == i.Id));

                foreach (var item in current)
                {
                    var known = tree.Find(i => i.Id == item.Id);

                    if (known == null)
                    {
                        tree.Add(item);
                        continue;
                    }

                    // Copies the new values onto the kept object so that references held by the
                    // tree list stay valid.
                    known.ParentId = item.ParentId;
                    known.TraceObject = item.TraceObject;
                    known.Title = item.Title;
                    known.Comment = item.Comment;
                    known.CreationTime = item.CreationTime;
                    known.Icon = item.Icon;
                    known.HasChildren = item.HasChildren;
                }
            }

            return true;
        }

        /// <summary>
        /// Depth-first fill: each server is added before its child servers, and its users follow
        /// those children. Top-level calls pass a null parentId.
        /// </summary>
        private void RecurseFillServersTree(List<ServersTreeItem> tree, IReadOnlyCollection<TmServer> servers, uint? parentId = null)
        {
            foreach (var server in servers)
            {
                var serverItem = new ServersTreeItem()
                {
                    Id = server.ProcessId,
                    ParentId = parentId,
                    TraceObject = server,
                    Title = server.Name,
                    Comment = server.Comment,
                    CreationTime = server.CreationTime,
                    HasChildren = false
                };

                // Top-level servers always get the gear icon; deeper servers pick an icon by exact
                // match on their original Comment.
                if (parentId == null)
                {
                    serverItem.Icon = FontIcon.Gear;
                }
                else if (server.Comment.Equals("(ССД)") || server.Comment.Equals("(ССД-Rbase)"))
                {
                    serverItem.Icon = CfTreeNodeExtensions.IconByName("rbsrv");
                }
                else if (server.Comment.Equals("(СДД)"))
                {
                    serverItem.Icon = CfTreeNodeExtensions.IconByName("pcsrv");
                }
                else if (server.Comment.Equals("(Delta)") || server.Comment.Equals("Дельта NT"))
                {
                    serverItem.Icon = CfTreeNodeExtensions.IconByName("delta_pc");
                }
                else if (server.Comment.Equals("(tmcalc)"))
                {
                    serverItem.Icon = CfTreeNodeExtensions.IconByName("tmcalc_pc");
                }
                else
                {
                    serverItem.Icon = FontIcon.Server;
                }

                // A nonzero ResState replaces the comment with the localized key "res-" plus the
                // state, so 2 gives "res-2". The icon was already chosen from the original
                // comment.
                if (server.ResState != 0)
                {
                    serverItem.Comment = i_L10n[$"res-{server.ResState}"];
                }
                
                // Ids already in the list are skipped, with their children and users.
                var itemIsNew = tree.Find(i => i.Id == serverItem.Id);
                
                if ( itemIsNew == null )
                {
                    tree.Add(serverItem);
                    
                    // HasChildren drives ExpandAll, so it is set for servers that have child
                    // servers or users.
                    if (server.Children.Count > 0)
                    {
                        serverItem.HasChildren = true;
                        RecurseFillServersTree(tree, server.Children, serverItem.Id);
                    }

                    if (server.Users.Count > 0)
                    {
                        serverItem.HasChildren = true;
                        foreach (var user in server.Users)
                        {
                            // A user's id is ProcessId + ThreadId, so process 100 with thread 5
                            // gives 105; its parent is the server's id.
                            var userItem = new ServersTreeItem()
                            {
                                Id = user.ProcessId + user.ThreadId,
                                ParentId = serverItem.Id,
                                TraceObject = user,
                                Icon = FontIcon.User,
                                Title = user.Name,
                                Comment = user.Comment,
                                CreationTime = user.CreationTime,
                                HasChildren = false
                            };
                            var userItemIsNew = tree.Find(i => i.Id == userItem.Id);
                            // A user whose id is already in the list is not added again.
                            if( userItemIsNew == null )
                            {
                                tree.Add(userItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the expanded set with every item that has children, so the whole tree opens.
        /// </summary>
        private async Task ExpandAll()
        {
            if (ServersTreeListRef != null)
            {
                var state = ServersTreeListRef.GetState();
                state.ExpandedItems =
                    new List<ServersTreeItem>();

                if (_serversFlatData != null)
                {
                    foreach (var iFlat in _serversFlatData)
                    {
                        if (iFlat.HasChildren)
                            state.ExpandedItems.Add(iFlat);
                    }
                }

                await ServersTreeListRef.SetStateAsync(state).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Clears the expanded set, which collapses every level.
        /// </summary>
        public async Task CollapseAll()
        {
            if (ServersTreeListRef != null)
            {
                var state = ServersTreeListRef.GetState();
                state.ExpandedItems =
                    new List<ServersTreeItem>();

                await ServersTreeListRef.SetStateAsync(state).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Expands only the last root item in list order; every other root and all deeper levels
        /// start collapsed.
        /// </summary>
        private async Task CollapseAllButTop()
        {
            if (ServersTreeListRef != null && _serversFlatData != null)
            {
                var state = ServersTreeListRef.GetState();
                state.ExpandedItems = new List<ServersTreeItem>();

                var rootItems = _serversFlatData.FindAll( i => i.ParentId == null);
                var lastRoot = rootItems.LastOrDefault();
                if (lastRoot != null)
                    state.ExpandedItems.Add(lastRoot);
                await ServersTreeListRef.SetStateAsync(state).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clearing _lastCurrentTraceItem makes the next Refresh stop the current trace and
        /// re-register it with the new flags.
        /// </summary>
        private void TraceEnabledClick()
        {
            if (!_traceEnabled)
            {
                _debugEnabled = false;
            }

            _lastCurrentTraceItem = null;
        }

        /// <summary>
        /// Turning debug on forces trace on; either way the tracer is re-registered on the next
        /// Refresh.
        /// </summary>
        private void DebugEnabledClick()
        {
            if (_debugEnabled)
            {
                _traceEnabled = true;
            }

            _lastCurrentTraceItem = null;
        }

        /// <summary>
        /// Clears only the records already shown; tracing continues.
        /// </summary>
        private void TraceLogClear()
        {
            _traceLog.Clear();
        }

        /// <summary>
        /// Saves the new orientation together with the current pane sizes; nothing is saved until
        /// the splitter reference exists.
        /// </summary>
        private async Task SetSplitterOrientation(SplitterOrientation newOrientation)
        {
            SplitterOrientation = newOrientation;
            if (_splitter != null)
            {
                _context!.SplitterOrientation = SplitterOrientation;
                _context!.SplitterState = _splitter.GetState();
                await UserContext!.SaveContext();
            }
        }

        private async Task OnSplitterResize()
        {
            if (_splitter != null)
            {
                // Saves the pane sizes after each resize, so they can be restored on the next
                // visit.
                _context!.SplitterState = _splitter.GetState();
                await UserContext!.SaveContext();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Saved pane sizes are applied only on the first render, once the splitter reference
            // is set.
            if (firstRender && _context?.SplitterState != null)
            {
                _splitter?.SetState(_context.SplitterState);
            }
            if (_traceEnabled)
            {
                // While tracing, each render scrolls the element with id "trace-end" into view so
                // that the newest records stay visible.
                await JsInterop!.ScrollIntoView("trace-end").ConfigureAwait(false);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The saved context is read before the first Refresh so that the orientation is known
            // when the page first renders.
            _context = UserContext!.ServerTreeContext;
            SplitterOrientation = _context!.SplitterOrientation;
            
            await Refresh().ConfigureAwait(false);
        }
        
        protected override async ValueTask DisposeAsyncCore()
        {
            // Stops any tracer still registered with the server before the base class disposes the
            // page.
            await OikConn.CfsApi.StopTmServerTrace();
            await base.DisposeAsyncCore();
        }

        protected override void OnInitialized()
        {
            // Runs before OnInitializedAsync, so refreshes are enabled before the first load.
            EnableRefreshes = true;
        }
    }
}
