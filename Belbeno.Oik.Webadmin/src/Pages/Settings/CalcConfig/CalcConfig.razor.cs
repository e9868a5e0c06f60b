/*
 * Loads, shows, edits and saves the script files of one pipe's calculation setup on the server.
 * When PipeName changes, the page reads `TM_SERVER/<pipe>/calc.cfg` through `CfsApi` and wraps
 * each entry as a `CalcTreeItem` under the single `RootItem` in `_tree`. It then asks the process
 * monitor whether each script's process is running. Selecting a row downloads that script once
 * into a textarea, and `SaveAll` writes back the config tree and any changed files, then restarts
 * either the root process or only the saved scripts' processes. Unsaved changes are offered for
 * saving before a pipe switch and again on dispose, and the whole markup is built by hand in
 * `BuildRenderTree` with fixed sequence numbers.
 */
using System.Text;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using SplitterResizeEventArgs = Telerik.Blazor.Components.SplitterResizeEventArgs;

namespace Belbeno.Oik.Webadmin.Pages.Settings.CalcConfig;

  public class CalcConfig : OikPage
  {
    [Inject]
    public IJsInterop JsInterop { get; set; } = null!;

    [Inject]
    public IUserContext UserContext { get; set; } = null!;

    [Inject]
    public ILogger<CalcConfig> Logger { get; set; } = null!;

    [Parameter]
    public string PipeName { get; set; } = "TMS";

    /// <summary>
    /// Starts empty, so the first `OnParametersSetAsync` sees a difference from any non-empty
    /// PipeName and performs the initial load.
    /// </summary>
    private string _lastPipeName = string.Empty;
    /// <summary>
    /// Holds exactly one element, the root; the tree list binds to this list, and scripts live in
    /// the root's Children. Code throughout reads `_tree.First()` and expects that root there.
    /// </summary>
    private List<ICalcTreeItem> _tree = [ new RootItem() ];
    
    /// <summary>
    /// Delegates entirely to the root item's IsDirty. It drives the save button, the save prompt
    /// and the early return in `SaveAll`.
    /// </summary>
    private bool IsDirty
    {
      get
      {
        var first = _tree.First();
        return first is RootItem { IsDirty: true };
      }
    }

    /// <summary>
    /// The debug button is enabled only when the test tmcalc start returned state 0 for this pipe
    /// and a script is currently shown in the editor.
    /// </summary>
    private bool DebugRestricted => !_traceAvailable || _selectedItem == null;

    /// <summary>
    /// Requires an authentication state whose user has the `WriteConfig` role. It gates saving, the
    /// row menu button and each menu action.
    /// </summary>
    private bool ModifyAllowed => AuthService?.AuthenticationState != null
      && AuthService.AuthenticationState.User.IsInRole("WriteConfig");

    protected override void OnInitialized()
    {
      EnableRefreshes = true;
    }
  
    /// <summary>
    /// Does work only when PipeName differs from the last loaded pipe. PipeName is briefly set back
    /// to the old value so a confirmed save writes to the old pipe's paths; `finally` restores the
    /// new value even if saving throws. For example, switching from "TMS" to "B" saves to
    /// `TM_SERVER/TMS/...` and then loads `TM_SERVER/B/calc.cfg`.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
      if (_lastPipeName.Equals(PipeName))
        return;

      var newPipeName = PipeName;
      PipeName = _lastPipeName;
      try
      {
        await SaveIfDirtyWithQuestion();
      }
      finally
      {
        PipeName = newPipeName;
      }

      _lastPipeName = PipeName;
      await LoadAll();
      
      // Only the first tuple element is used; a state of 0 marks tracing as available, which
      // `DebugRestricted` reads.
      var (state, _, _, _) = await OikConn.CfsApi.StartTestTmcalc(PipeName, string.Empty);
      _traceAvailable = state == 0;
    }

    /// <summary>
    /// Stores the splitter's current layout in the user context and persists it;
    /// `OnAfterRenderAsync` applies it again on the next first render.
    /// </summary>
    private async Task OnSplitterResize()
    {
      if (_splitter != null)
      {
        UserContext.CalcConfigContext.SplitterState = _splitter.GetState();
        await UserContext.SaveContext();
      }
    }

    /// <summary>
    /// The stored splitter layout is applied once, on first render, after the reference capture has
    /// set `_splitter`; spellcheck is switched off after every render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      if(firstRender && UserContext.CalcConfigContext.SplitterState != null)
        _splitter?.SetState(UserContext.CalcConfigContext.SplitterState);

      await JsInterop.SpellcheckOff();
    }

    /// <summary>
    /// Re-reads the running state of every script; it does nothing while the root has no children,
    /// such as before the first load.
    /// </summary>
    protected override async Task Refresh()
    {
      if (_tree.First().Children is not { } children)
        return;

      await UpdateRunningStatus(children.Cast<CalcTreeItem>());
    }

    /// <summary>
    /// Clicking the root or any non-script row clears the editor. A script's content is downloaded
    /// only while FileContent is null, so files added in this session (empty string) and already
    /// loaded ones are not fetched again. Because this handler returns void, the event callback
    /// does not wait for the download, so `StateHasChanged` is called once content arrives.
    /// </summary>
    private async void OnRowSelected(TreeListRowClickEventArgs args)
    {
      if (args.Item is not CalcTreeItem item)
      {
        _selectedItem = null;
        return;
      }

      _selectedItem = item;

      if (item.FileContent != null)
        return;

      // A random name in the temp directory keeps concurrent downloads from sharing a file.
      var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
      
      try
      {
        await OikConn.CfsApi.GetFile(localFile, Path.Combine("TM_SERVER", PipeName, item.FileName));
        var fileContent = TmUtil.ReadFile(localFile);
        // Content loaded from the server goes through InitFileContent, while user edits assign
        // FileContent in `OnFileContentChange`.
        item.InitFileContent(fileContent);
        File.Delete(localFile);
        StateHasChanged();
      }
      catch (Exception e)
      {
        Logger.LogError("{methodName}: {error}", nameof(OnRowSelected), e.Message);
        PopupService.ShowToastError(L.CalcConfig__Error_FailedToLoadScriptContent);
      }
    }

    /// <summary>
    /// Opens `calc.cfg` as a handle, copies its entries, frees the handle, and replaces the root's
    /// children. A zero handle leaves the current children as they were. Any exception is captured
    /// as a message and reported after the try block, and the rest of the method still runs: the
    /// loader is hidden, the editor is cleared, the root is expanded and the tree list is rebound.
    /// </summary>
    private async Task LoadAll()
    {
      var errString = "";
      _wait = true;

      try
      {
        var (treeHandle, _) = await OikConn.CfsApi.OpenConfigurationTree(
          Path.Combine("TM_SERVER", PipeName, "calc.cfg"));

        if (treeHandle != IntPtr.Zero)
        {
          var targetCalculatorsTree = await OikConn.CfsApi.GetCfTree(treeHandle, null);
          OikConn.CfsApi.FreeConfigurationTreeHandle(treeHandle);
          // Two entries are excluded by their exact names before the items are wrapped.
          var children = targetCalculatorsTree
            .Where(x => x.Name != "##FUnr" && x.Name != "##SRel")
            .Select(x => new CalcTreeItem(x)).ToList();

          // Running state is filled in before the children are attached, so the first render
          // already shows the indicators.
          await UpdateRunningStatus(children);
          _tree.First().Children = children.Cast<ICalcTreeItem>().ToList();
        }
      }
      catch (Exception e)
      {
        errString = e.Message;
      }

      if (!string.IsNullOrEmpty(errString))
      {
        PopupService.ShowToastError(L.CalcConfig__Error_FailedToLoadScriptsList);
        Logger.LogError("{methodName}: {error}", nameof(LoadAll), errString);
      }

      _wait = false;
      _selectedItem = null;
      await ExpandAll();
      _treeRef?.Rebind();
    }
    
    /// <summary>
    /// Checks each item in turn, one awaited process-monitor call per script.
    /// </summary>
    private async Task UpdateRunningStatus(IEnumerable<CalcTreeItem> items)
    {
      foreach (var item in items)
        item.Running = await ScriptIsRunning(item);
    }
    
    /// <summary>
    /// Writes the content to a UTF-8 temp file, uploads it over the script's server path, and
    /// deletes the temp file. On success, the modified flag is cleared so later saves skip this
    /// item. On failure, the user gets a toast with the script name, the error is logged, and false
    /// keeps the script out of the restart list.
    /// </summary>
    private async Task<bool> TrySaveFile(CalcTreeItem item)
    {
      var localFile = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
      await File.WriteAllTextAsync(localFile, item.FileContent, Encoding.UTF8);
      var (success, error) = await OikConn.CfsApi.PutFile(localFile, Path.Combine("TM_SERVER", PipeName, item.FileName));
      File.Delete(localFile);
    
      if (success)
      {
        item.ClearModified();
        return true;
      }

      PopupService.ShowToastError(string.Format(
        L.CalcConfig__Error_ScriptSaveFailed, item.Name));
      
      Logger.LogError("{methodName}: {error}", nameof(TrySaveFile), error);
      return false;
    }

    /// <summary>
    /// Runs only for users with write rights and when there are changes. When the root itself is
    /// marked modified, `calc.cfg` is rebuilt from all children; then each child with changed
    /// content is uploaded. For example, two edited scripts with an unchanged config restart just
    /// those two processes, while a rewritten config restarts only the root process.
    /// </summary>
    private async Task SaveAll()
    {
      if (!ModifyAllowed || !IsDirty)
        return;

      var treeItem = _tree.First();
      if (treeItem is not RootItem { Children: not null } root)
        return;

      // A snapshot list, so the loops below see a fixed set of children.
      var children = root.Children.Cast<CalcTreeItem>().ToList();

      _wait = true;

      try
      {
        var restartAll = false;
        if (root.Modified)
        {
          var rootChildrenCfNodes = children.Select(x => x.ToCfTreeNode());
          // If no handle is created, `calc.cfg` is not written, the root stays modified and
          // `restartAll` stays false.
          var treeHandle = OikConn.CfsApi.CreateConfigurationTree(rootChildrenCfNodes);

          if (treeHandle != IntPtr.Zero)
          {
            await OikConn.CfsApi.SaveConfigurationTree(treeHandle, Path.Combine("TM_SERVER", PipeName, "calc.cfg"));
            OikConn.CfsApi.FreeConfigurationTreeHandle(treeHandle);
            root.ClearModified();
            restartAll = true;
          }
        }

        var restartList = new List<CalcTreeItem>();
        foreach (var child in children.Where(x => x is { FileContentModified: true }))
        {
          var success = await TrySaveFile(child);
          // Scripts are queued for their own restart only when the upload worked and no root
          // restart will follow.
          if (success && !restartAll)
            restartList.Add(child);
        }

        if (restartAll)
          await RestartRootProcess();
        else
          await RestartDistinctProcesses(restartList);
      }
      catch (Exception e)
      {
        PopupService.ShowToastError(L.CalcConfig__Error_FailedToSave);
        Logger.LogError("{methodName}: {error}", nameof(SaveAll), e.Message);
      }
      finally
      {
         _wait = false;
      }
    }

    private async Task RestartDistinctProcesses(List<CalcTreeItem> items)
    {
      var servers = await OikConn.CfsApi.GetTmServers();
      if (servers == null)
        return;

      var processes = items.Select(x => $"{PipeName}#{x.FileName}");
      foreach (var processName in processes)
      {
        var server = servers.SingleOrDefault(x => x.DisplayName.Contains(processName));

        if (server == null)
          continue;

        var restartResult = OikConn.RestartProcess(server);
        if (!restartResult.Success)
        {
          PopupService.ShowToastError(string.Format(L.Error__FailedToRestartProcess, processName));
          Logger.LogError("{methodName}: {error}", nameof(RestartDistinctProcesses), restartResult.ErrorMessage);
        }
      }
    }

    /// <summary>
    /// Looks for the first server whose display name contains the pipe name followed by a fixed
    /// suffix in parentheses. A missing server is only shown as a toast; a failed restart is also
    /// logged.
    /// </summary>
    private async Task RestartRootProcess()
    {
      var servers = await OikConn.CfsApi.GetTmServers();
      if (servers == null)
        return;

      var rootServer = servers.ToList().Find(p => p.DisplayName.Contains($"{PipeName} (Дорасчет)"));
      if (rootServer == null)
      {
        PopupService.ShowToastError(L.CalcConfig__Error_FailedToRestartRootProcess);
        return;
      }

      var restartResult = OikConn.RestartProcess(rootServer);
      if(restartResult.Success)
        return;
      
      PopupService.ShowToastError(L.CalcConfig__Error_FailedToRestartRootProcess);
      Logger.LogError("{methodName}: {error}", nameof(RestartRootProcess), restartResult.ErrorMessage);
    }

    /// <summary>
    /// Asks before saving and saves only on confirmation. If declined, nothing is written; on a
    /// pipe switch, `LoadAll` then replaces the unsaved items.
    /// </summary>
    private async Task SaveIfDirtyWithQuestion()
    {
      if (!IsDirty)
        return;

      var confirmDialogModel = new ConfirmDialogModel(L.Dialog__Confirm__SaveChanges, L.Button__Save, "");
      var result = await PopupService.ConfirmAsync(confirmDialogModel);
      if (result)
        await SaveAll();
    }

    /// <summary>
    /// Only the root offers this action. The name must be non-empty, contain no invalid file-name
    /// characters, and differ from every existing child's Name. The stored file gets a `.clc`
    /// suffix, so "alpha" becomes `alpha.clc`. The new row is highlighted, but the editor keeps its
    /// current item until the row is clicked.
    /// </summary>
    private async Task OnAddFile(ICalcTreeItem root)
    {
      if (root is not RootItem rootItem)
        return;

      var promptModel = 
        new PromptDialogModel(L.CalcConfig__Dialog_AddFile, L.Button__Add, string.Empty, PromptDialogModel.PromptType.Text);
      
      var (ok, name) = await PopupService.PromptAsync(promptModel);
      
      if (!ok)
        return;

      if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        PopupService.ShowToastError(L.CalcConfig__Error_InvalidName);
        return;
      }

      if (rootItem.Children != null && rootItem.Children.Any(x => x is CalcTreeItem { Name: var n } && n == name))
      {
        PopupService.ShowToastError(string.Format(L.CalcConfig__Error_AlreadyExists, name));
        return;
      }

      var newFile = new CalcTreeItem { FileName = name + ".clc", FileContent = string.Empty };
      rootItem.AddChild(newFile);
      _selectedItems = [newFile];
      _treeRef?.Rebind();
    }

    /// <summary>
    /// After confirmation, the node is removed and the row before it is highlighted. For example,
    /// deleting the item at index 2 selects the item now at index 1. A first item (index 0) or an
    /// item not found clears the selection. The editor shows the previous item only if its content
    /// was already loaded.
    /// </summary>
    private async Task OnDeleteFile(CalcTreeItem node)
    {
      var treeItem = _tree.First();
      
      if (treeItem is not RootItem { Children: not null } root)
        return;

      var confirmDialogModel = 
        new ConfirmDialogModel(L.CalcConfig__ConfirmDeleteScript, L.Button__Delete, node.Name);
      
      var result = await PopupService.ConfirmAsync(confirmDialogModel);
      if (!result)
        return;

      var index = root.Children.IndexOf(node);
      root.RemoveChild(node);
      if (index is -1 or 0)
      {
        _selectedItems = [];
        _selectedItem = null;
      }
      else
      {
        _selectedItems = [root.Children[index - 1]];
        _selectedItem = root.Children[index - 1] is CalcTreeItem { FileContent: not null } previous ? previous : null;
      }
      _treeRef?.Rebind();
    }
    
    /// <summary>
    /// Does nothing when the last status check found the script not running.
    /// </summary>
    private async Task OnStopScript(CalcTreeItem node)
    {
      if (!node.Running)
        return;

      await OikConn.CfsApi.PmonStopProcess(GetScriptProcessNameArgs(node));
    }

    private async Task OnRestartScript(CalcTreeItem node)
    {
      await OikConn.CfsApi.PmonRestartProcess(GetScriptProcessNameArgs(node));
    }

    private async Task<bool> ScriptIsRunning(CalcTreeItem node)
    {
      var (isRunning, _) = await OikConn.CfsApi.PmonCheckProcess(GetScriptProcessNameArgs(node));
      return isRunning;
    }

    /// <summary>
    /// The same command string identifies a script for check, stop and restart. For pipe "TMS" and
    /// file `a.clc`, it yields `tmcalc_pc TMS#a.clc -FILEa.clc`.
    /// </summary>
    private string GetScriptProcessNameArgs(CalcTreeItem node)
    {
      return $"tmcalc_pc {PipeName}#{node.FileName} -FILE{node.FileName}";
    }

    /// <summary>
    /// `_tree` contains only the root, so this sets the root as the expanded item, which shows
    /// every script row.
    /// </summary>
    private async Task ExpandAll()
    {
      if (_treeRef == null)
        return;

      var state = _treeRef.GetState();
      state.ExpandedItems = _tree.ToList();
      await _treeRef.SetStateAsync(state);
    }

    /// <summary>
    /// On double click, expands or collapses rows that have a Children collection. `TryGetValue`
    /// finds the instance stored in the state set, which is then removed; otherwise the row is
    /// added. `ShouldRender` makes the row update.
    /// </summary>
    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
      if (_treeRef == null || args.Item is not ICalcTreeItem { Children: not null })
        return;

      var state = _treeRef.GetState();
      var expanded = new HashSet<ICalcTreeItem>(state.ExpandedItems);
      if (expanded.TryGetValue(args.Item as ICalcTreeItem, out var item))
        expanded.Remove(item);
      else
        expanded.Add(args.Item as ICalcTreeItem);
      state.ExpandedItems = expanded;
      await _treeRef.SetStateAsync(state);
      args.ShouldRender = true;
    }

    /// <summary>
    /// Fires on the textarea's change event, that is, when edited text is committed, not on every
    /// keystroke; a null value becomes an empty string.
    /// </summary>
    private static void OnFileContentChange(ChangeEventArgs e, CalcTreeItem item) =>
      item.FileContent = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Permission is checked again here because the menu can be opened and clicked separately.
    /// Allow and Restrict only flip Disabled on the in-memory item; Restart and Stop act on the
    /// process at once.
    /// </summary>
    private async Task OnMenuItemClickHandler(ContextMenuItem item)
    {
      if (!ModifyAllowed)
        return;

      switch (item)
      {
        case ContextMenuItemAdd a:
          await OnAddFile(a.Node);
          break;
        case ContextMenuItemDelete d when d.Node is CalcTreeItem calc:
          await OnDeleteFile(calc);
          break;
        case ContextMenuItemAllow a when a.Node is CalcTreeItem calc:
          calc.Disabled = false;
          break;
        case ContextMenuItemRestrict r when r.Node is CalcTreeItem calc:
          calc.Disabled = true;
          break;
        case ContextMenuItemRestart r when r.Node is CalcTreeItem calc:
          await OnRestartScript(calc);
          break;
        case ContextMenuItemStop r when r.Node is CalcTreeItem calc:
          await OnStopScript(calc);
          break;
      }
    }

    /// <summary>
    /// Gives the user a last chance to save before the page's resources are released by the base
    /// class.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
      await SaveIfDirtyWithQuestion();
      await base.DisposeAsyncCore();
    }

    /// <summary>
    /// Rebuilt for each menu opening and bound as the context menu's Data.
    /// </summary>
    private IEnumerable<ContextMenuItem> _menuItems = Enumerable.Empty<ContextMenuItem>();

    /// <summary>
    /// Builds the entries for the clicked row and then shows the shared context menu at the click
    /// position; `_menuRef` is set by the reference capture during render.
    /// </summary>
    private async Task OnMenuClick(ICalcTreeItem node, ButtonFlatMenuClickedArgs obj)
    {
      if (!ModifyAllowed)
        return;

      _menuItems = GetMenuItems(node);
      await _menuRef!.ShowAsync(obj.PositionX, obj.PositionY);  
    }

    /// <summary>
    /// The root only gets Add. A script gets Stop only while running, always gets Restart, gets
    /// Allow or Restrict depending on Disabled, and always gets Delete. For example, a running,
    /// enabled script yields Stop, Restart, Restrict and Delete.
    /// </summary>
    private static IEnumerable<ContextMenuItem> GetMenuItems(ICalcTreeItem node)
    {
      var menuItems = new List<ContextMenuItem>();

      switch (node)
      {
        case RootItem rootItem:
          menuItems.Add(new ContextMenuItemAdd { Node = rootItem });
          break;
        case CalcTreeItem calcItem:
          if (calcItem.Running)
            menuItems.Add(new ContextMenuItemStop { Node = calcItem });
          menuItems.Add(new ContextMenuItemRestart(calcItem.Running) { Node = calcItem });
          menuItems.Add(calcItem.Disabled
            ? new ContextMenuItemAllow { Node = calcItem }
            : new ContextMenuItemRestrict { Node = calcItem });
          menuItems.Add(new ContextMenuItemDelete { Node = calcItem });
          break;
      }

      return menuItems;
    }

    /// <summary>
    /// Markup is built by hand. Each call site keeps a fixed sequence number so Blazor's diff can
    /// match elements across renders. The loader is drawn on top only while `_wait` is set, and the
    /// debug component receives the selected script and a two-way visibility flag.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (_wait)
      {
        builder.OpenComponent<Loader>(0);
        builder.CloseComponent();
      }

      builder.OpenComponent<CalcConfigDebug>(1);
      builder.AddComponentParameter(2, "PipeName", PipeName);
      builder.AddComponentParameter(3, "Item", _selectedItem);
      builder.AddComponentParameter(4, "Visible", _traceVisible);
      builder.AddComponentParameter(5, "VisibleChanged",
        EventCallback.Factory.Create<bool>(this, (bool visible) => { _traceVisible = visible; }));
      builder.CloseComponent();

      builder.OpenComponent<Toolbar>(7);
      builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderToolbarContent);
      builder.CloseComponent();

      builder.OpenComponent<TelerikSplitter>(19);
      builder.AddComponentParameter(20, "Orientation", SplitterOrientation.Horizontal);
      builder.AddComponentParameter(21, "OnResize",
        EventCallback.Factory.Create<SplitterResizeEventArgs>(this, OnSplitterResize));
      builder.AddAttribute(22, "SplitterPanes", (RenderFragment)RenderSplitterPanes);
      // Sets `_splitter` after rendering, which `OnSplitterResize` and the first-render restore
      // depend on.
      builder.AddComponentReferenceCapture(90, component => _splitter = (TelerikSplitter)component);
      builder.CloseComponent();

      builder.OpenComponent<TelerikContextMenu<ContextMenuItem>>(92);
      builder.AddComponentParameter(93, "Data", _menuItems);
      builder.AddComponentParameter(94, "TextField", "Text");
      builder.AddComponentParameter(95, "OnClick",
        EventCallback.Factory.Create<ContextMenuItem>(this, OnMenuItemClickHandler));
      builder.AddComponentReferenceCapture(96, component => _menuRef = (TelerikContextMenu<ContextMenuItem>)component);
      builder.CloseComponent();
    }

    /// <summary>
    /// The debug button opens the trace view, and the save button is enabled only when there are
    /// changes and the user may write.
    /// </summary>
    private void RenderToolbarContent(RenderTreeBuilder builder)
    {
      builder.OpenComponent<ToolbarDebug>(9);
      builder.AddComponentParameter(10, "Disabled", DebugRestricted);
      builder.AddComponentParameter(11, "Clicked",
        EventCallback.Factory.Create<MouseEventArgs>(this, () => { _traceVisible = true; }));
      builder.AddComponentParameter(12, "class", "mr-1");
      builder.CloseComponent();

      builder.OpenComponent<ButtonAnimatedIcon>(14);
      builder.AddComponentParameter(15, "Icon", BelbenoSvgIcons.Save);
      builder.AddComponentParameter(16, "disabled", !IsDirty || !ModifyAllowed);
      builder.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAll));
      builder.CloseComponent();
    }

    /// <summary>
    /// The left pane holds the tree at 20% width; the right pane fills the rest with the editor.
    /// </summary>
    private void RenderSplitterPanes(RenderTreeBuilder builder)
    {
      builder.OpenComponent<SplitterPane>(23);
      builder.AddComponentParameter(24, "Size", "20%");
      builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderTree);
      builder.CloseComponent();

      builder.OpenComponent<SplitterPane>(83);
      builder.AddComponentParameter(84, "Class", "flex");
      builder.AddAttribute(85, "ChildContent", (RenderFragment)RenderEditor);
      builder.CloseComponent();
    }

    /// <summary>
    /// Single click loads the script into the editor, and double click toggles expansion.
    /// `_selectedItems` only drives row highlighting, while `_selectedItem` is what the editor and
    /// debug view show.
    /// </summary>
    private void RenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<TelerikTreeList<ICalcTreeItem>>(26);
      builder.AddComponentParameter(27, "Data", _tree);
      builder.AddComponentParameter(28, "ChildrenField", "Children");
      builder.AddComponentParameter(29, "OnRowClick",
        EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, OnRowSelected));
      builder.AddComponentParameter(30, "OnRowDoubleClick",
        EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, ExpandCollapseTreeItem));
      builder.AddComponentParameter(31, "SelectionMode", TreeListSelectionMode.Single);
      builder.AddComponentParameter(32, "Class", "grid-no-headers if-tree");
      builder.AddComponentParameter(33, "SelectedItems", _selectedItems);
      builder.AddComponentParameter(34, "SelectedItemsChanged",
        EventCallback.Factory.Create<IEnumerable<ICalcTreeItem>>(this,
          (IEnumerable<ICalcTreeItem> items) => { _selectedItems = items; }));
      builder.AddAttribute(35, "TreeListColumns", (RenderFragment)RenderTreeColumns);
      builder.AddComponentReferenceCapture(81, component => _treeRef = (TelerikTreeList<ICalcTreeItem>)component);
      builder.CloseComponent();
    }

    /// <summary>
    /// Three columns: the expandable name, status indicators and the row menu button.
    /// </summary>
    private void RenderTreeColumns(RenderTreeBuilder builder)
    {
      builder.OpenComponent<TreeListColumn>(36);
      builder.AddComponentParameter(37, "Expandable", true);
      builder.AddAttribute(38, "Template", (RenderFragment<object>)NameTemplate);
      builder.CloseComponent();

      builder.OpenComponent<TreeListColumn>(55);
      builder.AddComponentParameter(56, "Width", "110px");
      builder.AddAttribute(57, "Template", (RenderFragment<object>)StatusTemplate);
      builder.CloseComponent();

      builder.OpenComponent<TreeListColumn>(75);
      builder.AddComponentParameter(76, "Width", "80px");
      builder.AddAttribute(77, "Template", (RenderFragment<object>)MenuTemplate);
      builder.CloseComponent();
    }

    /// <summary>
    /// The root row shows only a folder icon; a script row shows a file icon and its name, with the
    /// name repeated as a tooltip.
    /// </summary>
    private static RenderFragment NameTemplate(object context) => builder =>
    {
      switch (context)
      {
        case RootItem:
          builder.OpenElement(39, "div");
          builder.AddAttribute(40, "class", "inline-flex align-middle");
          builder.OpenComponent<Components.BelbenoSvgIcon>(41);
          builder.AddComponentParameter(42, "Icon", BelbenoSvgIcons.Folder);
          builder.AddComponentParameter(43, "class", "w-4.5 h-[13px] fill-svg-fill");
          builder.CloseComponent();
          builder.CloseElement();
          break;
        case CalcTreeItem item:
          builder.OpenElement(44, "div");
          builder.AddAttribute(45, "class", "inline-flex items-center");
          builder.AddAttribute(46, "title", item.Name);
          builder.OpenComponent<Components.BelbenoSvgIcon>(47);
          builder.AddComponentParameter(48, "Icon", BelbenoSvgIcons.File);
          builder.AddComponentParameter(49, "class", "w-[14px] h-4.5 fill-svg-fill mr-4");
          builder.CloseComponent();
          builder.OpenElement(51, "span");
          builder.AddAttribute(52, "class");
          builder.AddContent(53, item.Name);
          builder.CloseElement();
          builder.CloseElement();
          break;
      }
    };

    /// <summary>
    /// Script rows show running, user-modified and restricted indicators driven by Running,
    /// Modified and Disabled; other rows render nothing.
    /// </summary>
    private static RenderFragment StatusTemplate(object context) => builder =>
    {
      if (context is not CalcTreeItem item)
        return;

      builder.OpenElement(58, "div");
      builder.AddAttribute(59, "class", "flex space-x-1");

      builder.OpenComponent<TreeIndicatorPulsingIcon>(60);
      builder.AddComponentParameter(61, "title", L.TreeIndicator__Running);
      builder.AddComponentParameter(62, "Active", item.Running);
      builder.AddComponentParameter(63, "Icon", BelbenoSvgIcons.RoundedPlay);
      builder.CloseComponent();

      builder.OpenComponent<TreeIndicatorIcon>(65);
      builder.AddComponentParameter(66, "title", L.TreeIndicator__UserModified);
      builder.AddComponentParameter(67, "Active", item.Modified);
      builder.AddComponentParameter(68, "Icon", BelbenoSvgIcons.CircleDot);
      builder.CloseComponent();

      builder.OpenComponent<TreeIndicatorIcon>(70);
      builder.AddComponentParameter(71, "title", L.TreeIndicator__Restricted);
      builder.AddComponentParameter(72, "Active", item.Disabled);
      builder.AddComponentParameter(73, "Icon", BelbenoSvgIcons.CircleX);
      builder.CloseComponent();

      builder.CloseElement();
    };

    /// <summary>
    /// Not static, because it reads ModifyAllowed and wires the row's item into `OnMenuClick`.
    /// </summary>
    private RenderFragment MenuTemplate(object context) => builder =>
    {
      if (context is not ICalcTreeItem item)
        return;

      builder.OpenComponent<ButtonFlatMenu>(78);
      builder.AddComponentParameter(79, "Disabled", !ModifyAllowed);
      builder.AddComponentParameter(80, "OnMenuClick",
        EventCallback.Factory.Create<ButtonFlatMenuClickedArgs>(this,
          (ButtonFlatMenuClickedArgs args) => OnMenuClick(item, args)));
      builder.CloseComponent();
    };

    /// <summary>
    /// Renders nothing when no script is shown. The textarea's content comes from FileContent, and
    /// the change callback writes back to the item captured at this render.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
      if (_selectedItem is not { } item)
        return;

      builder.OpenElement(86, "textarea");
      builder.AddAttribute(87, "class",
        "w-full h-full py-2.5 px-4 bg-property-grid-input-bg outline-none text-text-color font-mono resize-none thin-scrollbar");
      builder.AddAttribute(88, "onchange",
        EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnFileContentChange(e, item)));
      builder.AddContent(89, item.FileContent);
      builder.CloseElement();
    }
    
    /// <summary>
    /// Menu entries differ only by type and label; Text is bound through TextField, and
    /// `OnMenuItemClickHandler` dispatches on the concrete type.
    /// </summary>
    private abstract class ContextMenuItem { public abstract string Text { get; } }
    private abstract class TreeMenuItem : ContextMenuItem { public ICalcTreeItem Node { get; init; } = null!; }
    private class ContextMenuItemAdd : TreeMenuItem { public override string Text => L.CalcConfig__ContextMenu_AddScript; }
    private class ContextMenuItemDelete : TreeMenuItem { public override string Text => L.CalcConfig__ContextMenu_DeleteScript; }
    private class ContextMenuItemAllow : TreeMenuItem { public override string Text => L.ContextMenu__Allow; }
    private class ContextMenuItemRestrict : TreeMenuItem { public override string Text => L.ContextMenu__Restrict; }
    /// <summary>
    /// The label defaults to the restart text and is replaced by the start text when the script is
    /// not running; the getter-only property can still be assigned in the constructor.
    /// </summary>
    private class ContextMenuItemRestart : TreeMenuItem {
      public override string Text { get; } = L.ContextMenu__Restart;
      
      public ContextMenuItemRestart(bool isRunning)
      {
        if(isRunning)
          return;
        Text = L.CalcConfig__ContextMenu_Start;
      }
    }
    private class ContextMenuItemStop : TreeMenuItem { public override string Text => L.ContextMenu__Stop; }

    /// <summary>
    /// Rows highlighted in the tree list, kept separate from `_selectedItem`.
    /// </summary>
    private IEnumerable<ICalcTreeItem> _selectedItems = [];

    private TelerikContextMenu<ContextMenuItem>? _menuRef;
    private CalcTreeItem? _selectedItem;
    /// <summary>
    /// While true, the loader is drawn over the page during loading and saving.
    /// </summary>
    private bool _wait;
    /// <summary>
    /// Set from the test tmcalc start in `OnParametersSetAsync`.
    /// </summary>
    private bool _traceAvailable;
    /// <summary>
    /// Visibility of the debug view, set by the toolbar button and by the view's own change
    /// callback.
    /// </summary>
    private bool _traceVisible;
    private TelerikSplitter? _splitter;
    private TelerikTreeList<ICalcTreeItem>? _treeRef;
  }
