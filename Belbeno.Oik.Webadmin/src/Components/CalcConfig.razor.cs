/*
 * Blazor page for editing the calculation scripts of one pipe. It downloads the pipe's tree file,
 * lists each script under a single root row, fetches a script's text the first time its row is
 * clicked, and shows that text in a textarea. On save it uploads the modified scripts and then
 * restarts the matching server processes. The render tree, the menu handlers and the load/save
 * helpers share _tree, the two selection fields and the PipeName/_lastPipeName pair.
 * OnParametersSetAsync drives loading: when PipeName changes it first offers to save pending
 * edits, then reloads, and periodic Refresh keeps each script's running flag current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Belbeno.Oik.Webadmin.Utils.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Telerik.Blazor;
using Telerik.Blazor.Components;
// ReSharper disable MethodHasAsyncOverload

namespace Belbeno.Oik.Webadmin.Components
{
    public class CalcConfig : OikPage
    {
        [Inject] public IJsInterop JsInterop { get; set; }
        [Inject] public IUserContext UserContext { get; set; }
        [Inject] public ILogger<CalcConfig> Logger { get; set; }

        [Parameter] public string PipeName { get; set; } = "TMS";
        /// <summary>
        /// Name of the pipe whose tree is currently loaded. It starts empty, so the first parameter
        /// pass always differs from PipeName's default and triggers a load.
        /// </summary>
        private string _lastPipeName = string.Empty;

        private TelerikContextMenu<ContextMenuItem> _menuRef;
        private IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

        #region Models

        /// <summary>
        /// Always a one-element list holding the root row, and the script rows hang under
        /// root.Children. Many methods read _tree.First() and rely on that shape.
        /// </summary>
        private List<ICalcTreeItem> _tree = new() { new RootItem() };
        /// <summary>
        /// Drives only the tree's row highlight. _selectedItem separately drives the editor and
        /// debug panes, and the two are set independently.
        /// </summary>
        private IEnumerable<ICalcTreeItem> _selectedItems = new List<ICalcTreeItem>();
        private CalcTreeItem _selectedItem;
        private bool _wait = false;

        /// <summary>
        /// Set from the StartTestTmcalc return code when a pipe loads. Together with a selected
        /// script it enables the debug toolbar button.
        /// </summary>
        private bool _traceAvailable = false;
        private bool _traceVisible; //debug
        private TelerikSplitter _splitter;
        private TelerikTreeList<ICalcTreeItem> _treeRef;

        #endregion

        #region Layout

        /// <summary>
        /// Builds the page by hand: an optional loader, the debug dialog, a toolbar, a splitter
        /// with the script tree and the editor, and the shared context menu. Each sequence number
        /// is a constant tied to one call site, so the diff can match frames between renders, and
        /// numbers must stay unique per position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_wait)
            {
                builder.OpenComponent<Loader>(0);
                builder.CloseComponent();
            }

            builder.OpenComponent<CalcConfigDebug>(1);
            builder.AddAttribute(2, "PipeName", PipeName);
            builder.AddAttribute(3, "Item", _selectedItem);
            builder.AddAttribute(4, "Visible", _traceVisible);
            // Two-way binding, so when the debug dialog closes itself _traceVisible goes back to
            // false.
            builder.AddAttribute(5, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, value => { _traceVisible = value; }));
            builder.CloseComponent();

            builder.OpenComponent<Toolbar>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(toolbarBuilder =>
            {
                toolbarBuilder.OpenComponent<ToolbarDebug>(9);
                // DebugRestricted keeps this button disabled until trace is available and a script
                // row is selected.
                toolbarBuilder.AddAttribute(10, "Disabled", DebugRestricted);
                toolbarBuilder.AddAttribute(11, "Clicked",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _traceVisible = true; }));
                toolbarBuilder.AddAttribute(12, "class", "mr-1");
                toolbarBuilder.CloseComponent();

                toolbarBuilder.OpenComponent<ButtonAnimatedIcon>(14);
                toolbarBuilder.AddAttribute(15, "Icon", BelbenoSvgIcons.Save);
                // Save stays disabled while nothing is dirty or the user lacks the write role.
                toolbarBuilder.AddAttribute(16, "disabled", !IsDirty || !ModifyAllowed);
                toolbarBuilder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAll));
                toolbarBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<TelerikSplitter>(19);
            builder.AddAttribute(20, "Orientation", SplitterOrientation.Horizontal);
            // Every resize persists the pane sizes to the user context, and OnAfterRenderAsync
            // restores them on the first render.
            builder.AddAttribute(21, "OnResize",
                EventCallback.Factory.Create<SplitterResizeEventArgs>(this, OnSplitterResize));
            builder.AddAttribute(22, "SplitterPanes", (RenderFragment)(panesBuilder =>
            {
                panesBuilder.OpenComponent<SplitterPane>(23);
                panesBuilder.AddAttribute(24, "Size", "20%");
                panesBuilder.AddAttribute(25, "ChildContent", (RenderFragment)(treeBuilder =>
                {
                    treeBuilder.OpenComponent<TelerikTreeList<ICalcTreeItem>>(26);
                    treeBuilder.AddAttribute(27, "Data", _tree);
                    // The tree list walks Children to build the hierarchy: the root row first,
                    // then the scripts beneath it.
                    treeBuilder.AddAttribute(28, "ItemsField", "Children");
                    treeBuilder.AddAttribute(29, "OnRowClick",
                        EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, OnRowSelected));
                    // Double click toggles expansion through ExpandCollapseTreeItem instead of
                    // relying only on the expand arrow.
                    treeBuilder.AddAttribute(30, "OnRowDoubleClick",
                        EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, ExpandCollapseTreeItem));
                    treeBuilder.AddAttribute(31, "SelectionMode", TreeListSelectionMode.Single);
                    treeBuilder.AddAttribute(32, "Class", "grid-no-headers if-tree");
                    treeBuilder.AddAttribute(33, "SelectedItems", _selectedItems);
                    // Keeps _selectedItems in step with user clicks so later renders do not reset
                    // the highlight.
                    treeBuilder.AddAttribute(34, "SelectedItemsChanged",
                        EventCallback.Factory.Create<IEnumerable<ICalcTreeItem>>(this,
                            items => { _selectedItems = items; }));
                    treeBuilder.AddAttribute(35, "TreeListColumns", (RenderFragment)(columnsBuilder =>
                    {
                        columnsBuilder.OpenComponent<TreeListColumn>(36);
                        columnsBuilder.AddAttribute(37, "Expandable", true);
                        columnsBuilder.AddAttribute(38, "Template", (RenderFragment<object>)(context => cellBuilder =>
                        {
                            // The root row shows only a folder icon, while script rows get a file
                            // icon, their name and a hover title.
                            if (context is RootItem)
                            {
                                cellBuilder.OpenElement(39, "div");
                                cellBuilder.AddAttribute(40, "class", "inline-flex align-middle");
                                cellBuilder.OpenComponent<BelbenoSvgIcon>(41);
                                cellBuilder.AddAttribute(42, "Icon", BelbenoSvgIcons.Folder);
                                cellBuilder.AddAttribute(43, "class", "w-4.5 h-[13px] fill-svg-fill");
                                cellBuilder.CloseComponent();
                                cellBuilder.CloseElement();
                            }
                            else if (context is CalcTreeItem calcItem)
                            {
                                cellBuilder.OpenElement(44, "div");
                                cellBuilder.AddAttribute(45, "class", "inline-flex items-center");
                                cellBuilder.AddAttribute(46, "title", calcItem.Name);
                                cellBuilder.OpenComponent<BelbenoSvgIcon>(47);
                                cellBuilder.AddAttribute(48, "Icon", BelbenoSvgIcons.File);
                                cellBuilder.AddAttribute(49, "class", "w-[14px] h-4.5 fill-svg-fill mr-4");
                                cellBuilder.CloseComponent();
                                cellBuilder.OpenElement(51, "span");
                                cellBuilder.AddAttribute(52, "class");
                                cellBuilder.AddContent(53, calcItem.Name);
                                cellBuilder.CloseElement();
                                cellBuilder.CloseElement();
                            }
                        }));
                        columnsBuilder.CloseComponent();

                        columnsBuilder.OpenComponent<TreeListColumn>(55);
                        columnsBuilder.AddAttribute(56, "Width", "110px");
                        columnsBuilder.AddAttribute(57, "Template", (RenderFragment<object>)(context => cellBuilder =>
                        {
                            // The status column is empty for the root row and shows running,
                            // modified and restricted indicators for scripts.
                            if (context is not CalcTreeItem calcItem) return;

                            cellBuilder.OpenElement(58, "div");
                            cellBuilder.AddAttribute(59, "class", "flex space-x-1");
                            cellBuilder.OpenComponent<TreeIndicatorPulsingIcon>(60);
                            cellBuilder.AddAttribute(61, "title", L.TreeIndicator__Running);
                            cellBuilder.AddAttribute(62, "Active", calcItem.Running);
                            cellBuilder.AddAttribute(63, "Icon", BelbenoSvgIcons.RoundedPlay);
                            cellBuilder.CloseComponent();
                            cellBuilder.OpenComponent<TreeIndicatorIcon>(65);
                            cellBuilder.AddAttribute(66, "title", L.TreeIndicator__UserModified);
                            cellBuilder.AddAttribute(67, "Active", calcItem.Modified);
                            cellBuilder.AddAttribute(68, "Icon", BelbenoSvgIcons.CircleDot);
                            cellBuilder.CloseComponent();
                            cellBuilder.OpenComponent<TreeIndicatorIcon>(70);
                            cellBuilder.AddAttribute(71, "title", L.TreeIndicator__Restricted);
                            cellBuilder.AddAttribute(72, "Active", calcItem.Disabled);
                            cellBuilder.AddAttribute(73, "Icon", BelbenoSvgIcons.CircleX);
                            cellBuilder.CloseComponent();
                            cellBuilder.CloseElement();
                        }));
                        columnsBuilder.CloseComponent();

                        columnsBuilder.OpenComponent<TreeListColumn>(75);
                        columnsBuilder.AddAttribute(76, "Width", "80px");
                        columnsBuilder.AddAttribute(77, "Template", (RenderFragment<object>)(context => cellBuilder =>
                        {
                            // Every row, the root included, gets a menu button. GetMenuItems then
                            // decides which actions appear for that node type.
                            if (context is not ICalcTreeItem treeItem) return;

                            cellBuilder.OpenComponent<ButtonFlatMenu>(78);
                            cellBuilder.AddAttribute(79, "Disabled", !ModifyAllowed);
                            cellBuilder.AddAttribute(80, "OnMenuClick",
                                EventCallback.Factory.Create<ButtonFlatMenuClickedArgs>(this,
                                    args => OnMenuClick(treeItem, args)));
                            cellBuilder.CloseComponent();
                        }));
                        columnsBuilder.CloseComponent();
                    }));
                    // The reference is needed by ExpandAll, ExpandCollapseTreeItem and the Rebind
                    // calls after adding or deleting scripts.
                    treeBuilder.AddComponentReferenceCapture(81,
                        value => _treeRef = (TelerikTreeList<ICalcTreeItem>)value);
                    treeBuilder.CloseComponent();
                }));
                panesBuilder.CloseComponent();

                panesBuilder.OpenComponent<SplitterPane>(83);
                panesBuilder.AddAttribute(84, "Class", "flex");
                panesBuilder.AddAttribute(85, "ChildContent", (RenderFragment)(editorBuilder =>
                {
                    // The item is captured in a local so the onchange callback writes to the
                    // script this editor was rendered for, even if the selection changes before
                    // the event fires.
                    var item = _selectedItem;
                    // With no script selected the right pane stays empty.
                    if (item == null) return;

                    editorBuilder.OpenElement(86, "textarea");
                    editorBuilder.AddAttribute(87, "class",
                        "w-full h-full py-2.5 px-4\n                         bg-property-grid-input-bg outline-none\n                         text-text-color font-mono\n                         resize-none\n                         thin-scrollbar");
                    // The change event of a textarea fires when the edited text is committed on
                    // losing focus, not on every keystroke. FileContent is therefore updated only
                    // then.
                    editorBuilder.AddAttribute(88, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnFileContentChange(args, item)));
                    editorBuilder.AddContent(89, item.FileContent);
                    editorBuilder.CloseElement();
                }));
                panesBuilder.CloseComponent();
            }));
            // The splitter reference lets OnSplitterResize read the state and OnAfterRenderAsync
            // restore it.
            builder.AddComponentReferenceCapture(90, value => _splitter = (TelerikSplitter)value);
            builder.CloseComponent();

            builder.OpenComponent<TelerikContextMenu<ContextMenuItem>>(92);
            // OnMenuClick replaces this data with the actions for the clicked node before showing
            // the menu.
            builder.AddAttribute(93, "Data", _menuItems);
            builder.AddAttribute(94, "TextField", "Text");
            builder.AddAttribute(95, "OnClick",
                EventCallback.Factory.Create<ContextMenuItem>(this, itm => OnMenuItemClickHandler(itm)));
            builder.AddComponentReferenceCapture(96, value => _menuRef = (TelerikContextMenu<ContextMenuItem>)value);
            builder.CloseComponent();
        }

        #endregion

        #region MenuItems

        /// <summary>
        /// Base type for the menu entries. The context menu reads Text through its TextField
        /// setting.
        /// </summary>
        private abstract class ContextMenuItem //кастомный тип данных, для выпадающего меню
        {
            public abstract string Text { get; }
        }

        /// <summary>
        /// Carries the tree node the menu was opened on, so the click handler knows which row to
        /// act on.
        /// </summary>
        private abstract class TreeMenuItem : ContextMenuItem
        {
            public ICalcTreeItem Node { get; init; }
        }

        private class ContextMenuItemAdd : TreeMenuItem //добавить скрипт
        {
            public override string Text => L.CalcConfig__ContextMenu_AddScript;
        }

        private class ContextMenuItemDelete : TreeMenuItem //удалить скрипт
        {
            public override string Text => L.CalcConfig__ContextMenu_DeleteScript;
        }

        private class ContextMenuItemAllow : TreeMenuItem //разрешить скрипт
        {
            public override string Text => L.ContextMenu__Allow;
        }

        private class ContextMenuItemRestrict : TreeMenuItem //запретить скрипт
        {
            public override string Text => L.ContextMenu__Restrict;
        }

        private class ContextMenuItemRestart : TreeMenuItem //перезапустить скрипт
        {
            /// <summary>
            /// The property initializer runs before this body and sets the restart text. The body
            /// replaces it with the start text only for a stopped script: isRunning true shows
            /// restart, false shows start.
            /// </summary>
            public ContextMenuItemRestart(bool isRunning)
            {
                if (isRunning) return;
                Text = L.CalcConfig__ContextMenu_Start;
            }

            public override string Text { get; } = L.ContextMenu__Restart;
        }

        private class ContextMenuItemStop : TreeMenuItem //остановить скрипт
        {
            public override string Text => L.ContextMenu__Stop;
        }

        /// <summary>
        /// Dispatches a picked menu entry by its type. The write role is checked again here because
        /// the menu could have been opened before the role state changed.
        /// </summary>
        private async Task OnMenuItemClickHandler(ContextMenuItem item)
        {
            if (!ModifyAllowed) return;

            switch (item)
            {
                case ContextMenuItemAdd i: //добавить скрипт
                    await OnAddFile(i.Node);
                    break;
                // The property pattern also requires Node to be a CalcTreeItem, so script-only
                // actions do nothing when Node is the root.
                case ContextMenuItemDelete { Node: CalcTreeItem node }: //удалить скрипт
                    await OnDeleteFile(node);
                    break;
                case ContextMenuItemAllow { Node: CalcTreeItem node }: //разрешить скрипт
                    // Allow and restrict only flip the in-memory flag and make no server call
                    // here.
                    node.Disabled = false;
                    break;
                case ContextMenuItemRestrict { Node: CalcTreeItem node }: //запретить скрипт
                    node.Disabled = true;
                    break;
                case ContextMenuItemRestart { Node: CalcTreeItem node }: //перезапустить скрипт
                    await OnRestartScript(node);
                    break;
                case ContextMenuItemStop { Node: CalcTreeItem node }: //остановить скрипт
                    await OnStopScript(node);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the menu for the clicked row and opens it at the button's click coordinates.
        /// </summary>
        private async Task OnMenuClick(ICalcTreeItem node, ButtonFlatMenuClickedArgs obj)
        {
            if (!ModifyAllowed) return;
            _menuItems = GetMenuItems(node);
            await _menuRef.ShowAsync(obj.PositionX, obj.PositionY);
        }

        /// <summary>
        /// Root gets only "add script". A running, allowed script gets stop, restart, restrict and
        /// delete. A stopped, restricted script gets start, allow and delete.
        /// </summary>
        private static IEnumerable<ContextMenuItem> GetMenuItems(ICalcTreeItem node)
        {
            List<ContextMenuItem> menuItems = new();

            switch (node)
            {
                case RootItem rootItem: //добавить скрипт
                    menuItems.Add(new ContextMenuItemAdd { Node = rootItem });
                    break;
                case CalcTreeItem calcItem:
                    if (calcItem.Running)
                    {
                        //остановить
                        menuItems.Add(new ContextMenuItemStop { Node = calcItem });
                    }

                    //перезапустить
                    menuItems.Add(new ContextMenuItemRestart(calcItem.Running) { Node = calcItem });

                    //маска запрета/разрешения
                    menuItems.Add(
                        !calcItem.Disabled
                            ? new ContextMenuItemRestrict { Node = calcItem }
                            : new ContextMenuItemAllow { Node = calcItem }
                    );

                    //удалить скрипт
                    menuItems.Add(new ContextMenuItemDelete { Node = calcItem });
                    break;
            }

            return menuItems;
        }

        #endregion

        #region OnProperlyMethods

        /// <summary>
        /// Turns on the base page's periodic Refresh calls, which keep the running indicators
        /// current.
        /// </summary>
        protected override void OnInitialized() 
            => EnableRefreshes = true;

        /// <summary>
        /// Runs on every parameter pass but acts only when PipeName differs from the loaded pipe.
        /// Pending edits are offered for saving before _lastPipeName moves on, so they are uploaded
        /// under the old pipe.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (_lastPipeName.Equals(PipeName))
                return;

            await SaveIfDirtyWithQuestion();

            _lastPipeName = PipeName;
            await LoadAll();
            //debug
            var (retCode, _, _, _) = await OikConn.CfsApi.StartTestTmcalc(PipeName, string.Empty, 0, 0);
            // A return code of 0 marks the test trace as available for this pipe, and any other
            // code disables the debug button.
            _traceAvailable = retCode == 0;
        }

        /// <summary>
        /// Does nothing until the splitter reference has been captured by the render tree.
        /// </summary>
        private async Task OnSplitterResize()
        {
            if (_splitter == null) return;
            UserContext.CalcConfigContext.SplitterState = _splitter.GetState();
            await UserContext.SaveContext();
        }    

        /// <summary>
        /// Saved splitter state is applied only on the first render, so later renders keep the
        /// user's live sizes. Spellcheck is switched off after every render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && UserContext.CalcConfigContext.SplitterState != null)
                _splitter?.SetState(UserContext.CalcConfigContext.SplitterState);
            await JsInterop.SpellcheckOff();
        }

        /// <summary>
        /// Periodic refresh re-checks only the root's direct children. It does nothing before
        /// LoadAll has filled them.
        /// </summary>
        protected override async Task Refresh()
        {
            if (_tree.First().Children == null)
                return;
            await UpdateRunningStatus(_tree.First().Children.Cast<CalcTreeItem>());
        }

        #endregion

        /// <summary>
        /// Clicking the root row clears the edited item. Script text is downloaded only the first
        /// time, when FileContent is still null. Because this is async void, the event's automatic
        /// re-render happens at the first await, so the explicit StateHasChanged at the end shows
        /// the loaded text.
        /// </summary>
        private async void OnRowSelected(TreeListRowClickEventArgs args)
        {
            if (args.Item is not CalcTreeItem item)
            {
                _selectedItem = null;
                return;
            }

            _selectedItem = item;
            // New scripts from OnAddFile start with empty content, not null, so they are never
            // downloaded.
            if (item.FileContent != null) return;

            // The script is fetched into a uniquely named temp file, read, then deleted.
            var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
            var (result, error, _) = await OikConn.CfsApi.GetFile(
                localFile,
                Path.Combine("TM_SERVER", PipeName, item.FileName),
                20000);

            if (!result)
            {
                Logger.LogError("{methodName}: {error}", nameof(OnRowSelected), error);
                PopupService.ShowToastError(L.CalcConfig__Error_FailedToLoadScriptContent);
            }
            else
            {
                // Script files are read as windows-1251. TrySaveFile writes with the same
                // encoding, so text survives a load and save round trip.
                var text = await File.ReadAllTextAsync(localFile, System.Text.Encoding.GetEncoding("windows-1251"));
                item.InitFileContent(text);
                File.Delete(localFile);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Starts from a fresh root, so any previous pipe's rows and selection data are dropped
        /// from the tree. If the tree file cannot be fetched, the root gets an empty child list
        /// instead of failing.
        /// </summary>
        private async Task LoadAll()
        {
            _tree = new List<ICalcTreeItem> { new RootItem() };

            var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
            var (retCode, _, _) = await OikConn.CfsApi.GetFile(localFile,
                Path.Combine("TM_SERVER", PipeName, "##This", PipeName + "#.tree"));
            var tree = retCode
                ? await OikConn.CfsApi.ParseCfTree(localFile)
                : new List<CfTreeNode>();

            // Убираем из списка служебные '##FUnr' и '##SRel'
            tree.RemoveAll(x => x.Name is "##FUnr" or "##SRel");
            // Each parsed node becomes one script row under the root.
            _tree.First().Children = tree.Select(x => new CalcTreeItem(x)).ToList<ICalcTreeItem>();

            File.Delete(localFile);

            await UpdateRunningStatus(_tree.First().Children.Cast<CalcTreeItem>());
        }

        /// <summary>
        /// Checks are awaited one after another, so each script costs one process-check round trip.
        /// </summary>
        private async Task UpdateRunningStatus(IEnumerable<CalcTreeItem> items)
        {
            foreach (var item in items)
                item.Running = await ScriptIsRunning(item);
        }

        /// <summary>
        /// Writes the edited text to a temp file in windows-1251, uploads it with a 20000 timeout
        /// and deletes the temp file. It clears the item's modified state only on success, and
        /// otherwise shows a toast and logs the error.
        /// </summary>
        private async Task<bool> TrySaveFile(CalcTreeItem item)
        {
            var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());

            await File.WriteAllTextAsync(localFile, item.FileContent, System.Text.Encoding.GetEncoding("windows-1251"));

            // Uses _lastPipeName, the pipe the tree was loaded from. During a pipe switch,
            // SaveIfDirtyWithQuestion runs before _lastPipeName changes, so edits go to the old
            // pipe's folder.
            var (success, error) = await OikConn.CfsApi.PutFile(localFile, Path.Combine("TM_SERVER", _lastPipeName, item.FileName), 20000);
            File.Delete(localFile);

            if (success)
            {
                item.ClearModified();
                return true;
            }

            PopupService.ShowToastError(string.Format(L.CalcConfig__Error_ScriptSaveFailed, item.Name));
            Logger.LogError("{methodName}: {error}", nameof(TrySaveFile), error);
            return false;
        }

        /// <summary>
        /// Uploads every script whose content was modified. It stops at the first failed upload,
        /// leaving the rest modified and restarting nothing. Processes are restarted only when
        /// every upload succeeded and at least one script was saved.
        /// </summary>
        private async Task SaveAll()
        {
            if (_tree.First() is not RootItem root)
                return;

            // The list is materialized before saving, because TrySaveFile clears the modified flag
            // that the Where filter reads.
            var itemsToSave = root.Traverse().OfType<CalcTreeItem>().Where(x => x.FileContentModified).ToList();
            foreach (var item in itemsToSave)
            {
                var ok = await TrySaveFile(item);
                if (!ok) return;
            }

            if (itemsToSave.Count > 0)
                await RestartDistinctProcesses(itemsToSave);
        }

        /// <summary>
        /// Looks up a running server for each saved script and restarts it. Scripts with no
        /// matching server are skipped, and a failed restart shows a toast but the loop continues.
        /// </summary>
        private async Task RestartDistinctProcesses(List<CalcTreeItem> items)
        {
            var tmServers = await OikConn.CfsApi.GetTmServers();
            if (tmServers == null)
                return;

            // Example: pipe "TMS" and file "a.clc" give the process name "TMS#a.clc".
            var processesNeedForRestart = items.Select(x => _lastPipeName + "#" + x.FileName);
            foreach (var processName in processesNeedForRestart)
            {
                // SingleOrDefault expects at most one server whose display name contains the
                // process name, and returns null when none matches.
                var tmServer = tmServers.SingleOrDefault(x => x.DisplayName.Contains(processName));
                if (tmServer != null)
                {
                    var result = OikConn.RestartProcess(tmServer);
                    if (!result.Success)
                    {
                        PopupService.ShowToastError(string.Format(L.Error__FailedToRestartProcess, processName));
                        Logger.LogError("{methodName}: {error}", nameof(RestartDistinctProcesses), result.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the first server whose display name contains the pipe name followed by a fixed
        /// suffix. It shows the same toast whether no such server exists or the restart fails.
        /// </summary>
        private async Task RestartRootProcess()
        {
            var tmServers = await OikConn.CfsApi.GetTmServers();

            if (tmServers == null) return;
            var rootProcess = tmServers.ToList().Find(p => p.DisplayName.Contains(PipeName + " (Дорасчет)"));

            if (rootProcess == null)
            {
                PopupService.ShowToastError(L.CalcConfig__Error_FailedToRestartRootProcess);
                return;
            }

            var result = OikConn.RestartProcess(rootProcess);
            if (!result.Success)
            {
                PopupService.ShowToastError(L.CalcConfig__Error_FailedToRestartRootProcess);
                Logger.LogError("{methodName}: {error}", nameof(RestartRootProcess), result.ErrorMessage);
            }
        }

        /// <summary>
        /// Asks the user only when some script is dirty. Declining discards nothing in memory, but
        /// the caller then goes on to reload or dispose anyway.
        /// </summary>
        private async Task SaveIfDirtyWithQuestion()
        {
            if (!IsDirty) return;
            var args = new ConfirmDialogModel(
                L.Dialog__Confirm__SaveChanges,
                L.Button__Save,
                "");

            var res = await PopupService.ConfirmAsync(args);
            if (res)
                await SaveAll();
        }

        /// <summary>
        /// Adds a script only under the root row. The entered name must be non-empty, contain no
        /// invalid file-name characters and not match an existing script's Name.
        /// </summary>
        private async Task OnAddFile(ICalcTreeItem root)
        {
            if (root is not RootItem rootNode)
                return;

            var (status, name) = await PopupService.PromptAsync(new PromptDialogModel(
                L.CalcConfig__Dialog_AddFile,
                L.Button__Add,
                string.Empty,
                PromptDialogModel.PromptType.Text));
            if (!status) return;
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                PopupService.ShowToastError(L.CalcConfig__Error_InvalidName);
                return;
            }

            if (rootNode.Children != null && rootNode.Children.Any(x => x is CalcTreeItem calcTreeItem && calcTreeItem.Name == name))
            {
                PopupService.ShowToastError(string.Format(L.CalcConfig__Error_AlreadyExists, name));
                return;
            }

            // The ".clc" extension is appended, so entering "calc1" creates "calc1.clc". Empty
            // content marks the script as already loaded.
            var newCalcItem = new CalcTreeItem { FileName = name + ".clc", FileContent = string.Empty };
            rootNode.AddChild(newCalcItem);

            // Highlights the new row, then Rebind makes the tree list pick up the changed child
            // list.
            _selectedItems = new List<ICalcTreeItem> { newCalcItem };
            _treeRef?.Rebind();
        }

        /// <summary>
        /// After confirmation it removes the script from the tree and moves the selection to the
        /// script just above it.
        /// </summary>
        private async Task OnDeleteFile(CalcTreeItem node)
        {
            if (_tree.First() is not RootItem root || root.Children == null)
                return;

            var args = new ConfirmDialogModel(
                L.CalcConfig__ConfirmDeleteScript,
                L.Button__Delete,
                node.Name);

            var res = await PopupService.ConfirmAsync(args);
            if (!res)
                return;

            // The index is taken before removal. For children [a, b, c], deleting c at index 2
            // then selects index 1, which is b.
            var selectedIndex = root.Children.IndexOf(node);

            root.RemoveChild(node);

            // Deleting the first script clears the selection and the edited item.
            if (selectedIndex == -1 || selectedIndex == 0)
            {
                _selectedItems = new List<ICalcTreeItem>();
                _selectedItem = null;
            }
            else
            {
                _selectedItems = new List<ICalcTreeItem> { root.Children[selectedIndex - 1] };
                _selectedItem = root.Children[selectedIndex - 1] as CalcTreeItem;
            }

            _treeRef?.Rebind();
        }

        /// <summary>
        /// Uses the cached Running flag from the last refresh, so stop is skipped for a script not
        /// seen running.
        /// </summary>
        private async Task OnStopScript(CalcTreeItem node)
        {
            if (!node.Running)
                return;

            await OikConn.CfsApi.PmonStopProcess(GetScriptProcessNameArgs(node));
        }

        /// <summary>
        /// Restart is sent whether or not the script is running, which is why the same menu entry
        /// serves as start for stopped scripts.
        /// </summary>
        private async Task OnRestartScript(CalcTreeItem node) 
            => await OikConn.CfsApi.PmonRestartProcess(GetScriptProcessNameArgs(node));

        private async Task<bool> ScriptIsRunning(CalcTreeItem node)
        {
            var (status, _) = await OikConn.CfsApi.PmonCheckProcess(GetScriptProcessNameArgs(node));
            return status;
        }

        /// <summary>
        /// Stop, restart and check all use this one string, so they address the same process.
        /// Example: pipe "TMS", file "a.clc" gives "tmcalc_pc TMS#a.clc -FILEa.clc".
        /// </summary>
        private string GetScriptProcessNameArgs(CalcTreeItem node) => $"tmcalc_pc {PipeName}#{node.FileName} -FILE{node.FileName}";

        private async Task ExpandAll()
        {
            if (_treeRef == null) 
                return;

            var treeState = _treeRef.GetState();
            // _tree holds only the root, so this expands the root row and reveals every script.
            treeState.ExpandedItems = _tree.ToList();
            await _treeRef.SetStateAsync(treeState);
        }

        /// <summary>
        /// Toggles expansion for rows that have a Children list, which in practice is the root.
        /// Script rows with no children are ignored.
        /// </summary>
        private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
        {
            if (_treeRef == null || args.Item is not ICalcTreeItem { Children: { } }) return;
            var state = _treeRef.GetState();
            // The expanded set is copied into a HashSet so the clicked item can be found, then
            // removed if present or added if absent.
            var hashSet = new HashSet<ICalcTreeItem>(state.ExpandedItems);
            if (hashSet.TryGetValue((ICalcTreeItem)args.Item, out var existingKey))
                hashSet.Remove(existingKey);
            else
                hashSet.Add((ICalcTreeItem)args.Item);
            state.ExpandedItems = hashSet;
            await _treeRef.SetStateAsync(state);
            // Requests a re-render so the new expansion state shows at once.
            args.ShouldRender = true;
        }

        #region HELPERS

        /// <summary>
        /// Dirty state comes from the root, which aggregates its scripts. Without a root, nothing
        /// is considered dirty.
        /// </summary>
        private bool IsDirty => _tree.First() is RootItem { IsDirty: true };

        /// <summary>
        /// The debug button is blocked when trace is unavailable or no script is being edited.
        /// </summary>
        private bool DebugRestricted => !_traceAvailable || _selectedItem == null;

        /// <summary>
        /// A null value from the browser becomes an empty string, so FileContent is never set to
        /// null after an edit.
        /// </summary>
        private static void OnFileContentChange(ChangeEventArgs e, CalcTreeItem item)
        {
            item.FileContent = e.Value?.ToString() ?? string.Empty;
        }

        //double safety
        private bool ModifyAllowed => AuthService?.AuthenticationState?.User.IsInRole("WriteConfig") == true;

        /// <summary>
        /// Leaving the page offers to save pending edits before the base class disposes its
        /// resources.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            await SaveIfDirtyWithQuestion();
            await base.DisposeAsyncCore();
        }
        #endregion
    }
}
