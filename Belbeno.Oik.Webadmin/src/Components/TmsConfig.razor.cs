/*
 * Backs a Blazor component that edits two configuration trees of the instance named by PipeName.
 * It downloads a schema file and parses it into tag descriptions, then loads tms.cfg and hw.cfg
 * under two fixed roots, shows the selected node's properties in a property grid and writes edits
 * back into each node's property dictionary. Tree context menus add, copy, paste, delete, move,
 * enable or disable nodes, and property menus copy a value to later siblings or sort siblings by
 * it. Every change sets _isDirty, which drives a save prompt on switching instance or on disposal.
 * Saving writes both files, reloads them and remaps the expanded and selected nodes onto the new
 * objects. _tagsDict is the shared schema that menus, uniqueness checks, search and property
 * building all consult, so most features stay empty until OnInitializedAsync has filled it.
 */
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using System.Globalization;
using System.Text.RegularExpressions;
using Telerik.Blazor.Components;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Belbeno.Oik.Webadmin.Components;

public partial class TmsConfig
{
  /// <summary>
  ///   Название экземпляра ТМС
  /// </summary>
  [Parameter]
  public string PipeName { get; set; } = "TMS";

  /// <summary>
  /// Pipe whose trees are currently loaded and grabbed. OnParametersSetAsync compares it with
  /// PipeName to detect a switch; it starts empty, so the first non-empty name triggers a load.
  /// </summary>
  private string _lastPipeName = string.Empty;
  /// <summary>
  /// Displayed forest. LoadAll replaces it with exactly two roots: TM_SERVER holds the tms.cfg tree
  /// and TELEMETRY holds the hw.cfg tree.
  /// </summary>
  private List<CfTreeNode> _cfTreeNodes = new();

  // Свойство контекста доступа к буферу обмена
  [Inject] public ClipboardService ClipboardService { get; set; }
  [Inject] public Interfaces.IUserContext UserContext { get; set; }
  [Inject] public ILogger<TmsConfig> Logger { get; set; }
  [Inject] public Interfaces.IJsInterop JsInterop { get; set; }

  /// <summary>
  ///   Сообщение во весь экран
  /// </summary>
  /// <remarks>
  ///   Если не пустая строка, то во весь экран появляется сообщение полупрозрачное сообщение
  /// </remarks>
  private string _waitString = string.Empty;
  /// <summary>
  /// Current tree selection. The code treats only its first element as the node being edited, and
  /// property menu actions return early when it is empty.
  /// </summary>
  private IEnumerable<CfTreeNode> _selectedItems = Enumerable.Empty<CfTreeNode>();
  private List<CfTreeNode> _expandedItems = new();
  private List<TreeContextMenuItem> _menuItems = new();
  private List<PropMenuItem> _propsMenuItems = new();
  /// <summary>
  /// Schema parsed from the downloaded file, keyed by tag name. It holds both node tags (allowed
  /// children, property list) and property tags (type, limits, choices), and stays empty until
  /// OnInitializedAsync succeeds.
  /// </summary>
  private Dictionary<string, TagData> _tagsDict = new();
  private Dictionary<string, List<string>> _filesChoices = new();
  private string _searchText = string.Empty;

  /// <summary>
  /// UI state for the current pipe, taken from or registered in UserContext; it carries the
  /// splitter layout between visits.
  /// </summary>
  private TmsConfigContext _currentContext = new();
  private IEnumerable<IPropertyGridProperty> _properties = Enumerable.Empty<IPropertyGridProperty>();
  private TelerikTreeList<CfTreeNode>? _treeListRef;
  private TelerikContextMenu<TreeContextMenuItem>? _treeContextMenuRef;
  private TelerikContextMenu<PropMenuItem>? _propsContextMenuRef;
  private DynamicPropertyGrid _propertyGridRef;

  /// <summary>
  /// Splits multi-value schema entries, encodes line breaks in multiline values, and is passed to
  /// the flat-list copy, paste and lookup helpers.
  /// </summary>
  private static readonly char Separator = '`';

  /// <summary>
  /// When false, GetNodeProperties hides properties whose usage type is Optional.
  /// </summary>
  private bool _showOptional;

  private TelerikSplitter Splitter { get; set; } = null!;
  /// <summary>
  /// Assumed pixel height of one context menu row, used only to estimate how far a menu would run
  /// past the window.
  /// </summary>
  private const int RowHeight = 44;

  /// <summary>
  /// Save, property menu actions and the enabled state of numeric, selector and multiline grid
  /// fields depend on the WriteConfig role.
  /// </summary>
  private bool ModifyAllowed => AuthService?.AuthenticationState != null &&
                                AuthService.AuthenticationState.User.IsInRole("WriteConfig");

  /// <summary>
  /// The tms.cfg tree (children of TM_SERVER) and the flat list that LoadCfgFile returned with it.
  /// The flat list is handed back to SaveCfgFile when saving, and both are nulled at the start of
  /// each LoadAll.
  /// </summary>
  private List<CfTreeNode> _tmsTreeNodes = null;
  private List<CfTreeNode> _tmsOrigFlatList = null;
  /// <summary>
  /// The same pair for hw.cfg under TELEMETRY.
  /// </summary>
  private List<CfTreeNode> _hwTreeNodes = null;
  private List<CfTreeNode> _hwOrigFlatList = null;

  private bool _wait;

  /// <summary>
  /// Filled by OnInitializedAsync and offered as options wherever a '&lt;tzones&gt;' choice
  /// appears.
  /// </summary>
  private IReadOnlyCollection<string> _timeZonesList = null;
  /// <summary>
  /// Set by every tree or property change and cleared by LoadAll or a successful save;
  /// SaveIfDirtyWithQuestion prompts only while it is set.
  /// </summary>
  private bool _isDirty;

  private bool _searchVisible;
  private List<TmsConfigSearch.SearchItem> _searchResult;

  /// <summary>
  /// Set when a pipe's context is chosen, so that the next render applies that context's splitter
  /// layout; OnAfterRender clears it.
  /// </summary>
  private bool _shouldGetContext;

  #region События компонента

  /// <summary>
  /// Builds the property context menu for the clicked grid row and opens it at the click point. The
  /// switch takes the first matching case, so read-only info strings get an empty menu even if they
  /// also implement a later interface. String and numeric properties get Multiply,
  /// MultiplyWithIncrease and SortBy, and the listed selector-like kinds get Multiply and SortBy.
  /// The menu opens even when its list is empty.
  /// </summary>
  private async Task OnPropertyMenuClick(DynamicPropertyGridMenuClickArgs args)
  {
    _propsMenuItems = new List<PropMenuItem>();

    switch (args.Property)
    {
      // Для свойств произвольного формата
      case PropertyGridPropertyInfoString:
        break;

      // Для строковых свойств и свойств, которые могут принимать численные значения
      case PropertyGridPropertyString or IPropertyGridPropertyNumeric:
        _propsMenuItems.Add(new Multiply { Property = args.Property });
        _propsMenuItems.Add(new MultiplyWithIncrease { Property = args.Property });
        _propsMenuItems.Add(new SortBy { Property = args.Property });
        break;

      // Для свойств, которые могут иметь одно из выбранных значений
      case PropertyGridPropertyValuesCheckbox:
      case PropertyGridPropertyMultiline:
      case PropertyGridPropertyDateTime:
      case PropertyGridPropertyInputSelector:
      case IPropertyGridValueTypeProperty:
      case IPropertyGridPropertyWithSelector:
      case IPropertyGridEnumProperty:
        _propsMenuItems.Add(new Multiply { Property = args.Property });
        _propsMenuItems.Add(new SortBy { Property = args.Property });
        break;

      // Прочие
      default:
        break;
    }

    if (_propsContextMenuRef is not null)
    {
      await _propsContextMenuRef.ShowAsync(args.PositionX, args.PositionY);
    }
  }

  /// <summary>
  /// Dispatches a tree menu choice by the item's concrete type. Plain header items, such as the Add
  /// and Edit submenus or branch groups, fall to default and do nothing. The tree list is rebound
  /// after every choice so that changes to Children lists become visible.
  /// </summary>
  private async void OnTreeMenuItemClickHandler(TreeContextMenuItem item)
  {
    switch (item)
    {
      case AddMenuItem add:
        await AddNode(add.Node, add.Tag);
        break;

      case MoveMenuItem move:
        MoveNode(move.Node, move.Direction);
        break;

      case ExpandBranchMenuItem expand:
        await ExpandBranch(expand.Node);
        break;

      case DeleteMenuItem delete:
        await DeleteNodes(delete.Node, delete.DeleteOptions);
        break;

      case CopyMenuItem copy:
        await CopyNode(copy.Node);
        break;

      case PasteMenuItem paste:
        await PasteNode(paste.Node);
        break;

      case AllowMenuItem allow:
        AllowNode(allow.Node);
        break;

      case RestrictMenuItem restrict:
        RestrictNode(restrict.Node);
        break;

      default:
        break;
    }

    // Перерисовываем дерево
    _treeListRef?.Rebind();
  }

  /// <summary>
  /// Applies a property menu choice to the first selected node. Both actions work on the node's
  /// siblings, so the node needs a parent with a Children list. Disabled properties and users
  /// without write access are ignored.
  /// </summary>
  private async void OnPropsMenuItemClickHandler(PropMenuItem item)
  {
    // Всегда можно добавить проверку на null в цепочке в предыдущем if, но так лучше читается
#pragma warning disable CS8602, CS8604
    if (!_selectedItems.Any() || _selectedItems.First()?.Parent?.Children == null)
      return;

    var activeNode = _selectedItems.First();
#pragma warning restore CS8602, CS8604

    if (!item.Property.Enabled || !ModifyAllowed)
      return;

    switch (item)
    {
      case Multiply:
      case MultiplyWithIncrease:
        // One method serves both items; the flag decides whether each copy gets an increment that
        // grows with the distance.
        MultiplyProperty(item.Property, activeNode, item is MultiplyWithIncrease);
        break;

      case SortBy:
        await SortByProperty(item.Property, activeNode);
        break;
    }
  }

  /// <summary>
  /// Prepares the tree menu for the node and opens it, moving it up when its tallest level would
  /// run past the bottom of the window.
  /// </summary>
  private async Task OnMenuClick(CfTreeNode node, ButtonFlatMenuClickedArgs args)
  {
    if (_treeContextMenuRef is null)
      return;

    PrepareMenuItems(node);

    var visibleRegion = await JsInterop.GetBrowserDimensions();
    var wantedMenuHeight = args.PositionY + GetMaxMenuChildren(_menuItems) * RowHeight;
    var needToRemove = wantedMenuHeight - visibleRegion.Height;
    // The menu is moved up by half the overflow. Example: a click at Y 600 with a largest level of
    // 10 rows gives 600 + 440 = 1040; in a 900-pixel window the overflow is 140, so the menu opens
    // at 600 - 70 = 530.
    var clickY = needToRemove > 0 ? args.PositionY - (needToRemove / 2) : args.PositionY;

    await _treeContextMenuRef.ShowAsync(args.PositionX, clickY);
  }

  /// <summary>
  /// Подготовка вариантов списков элементов контекстного меню
  /// </summary>
  private void PrepareMenuItems(CfTreeNode node)
  {
    // Дефолтное меню только с добавлением узлов
    _menuItems = new List<TreeContextMenuItem>
    {
      new()
      {
        Text = L.TmsConfig__ContextMenu_Add,
        Children = GetAddMenuItems(node)
      }
    };

    // Roots (TM_SERVER and TELEMETRY have no parent) get only the Add submenu. Copy, paste,
    // delete, move and enable/disable all need a parent's child list to work on.
    if (node.Parent == null)
      return;

    // Меню редактирования
    _menuItems.Add(new TreeContextMenuItem
    {
      Text = L.TmsConfig__ContextMenu_Edit,
      Children = new List<TreeContextMenuItem>
      {
        new CopyMenuItem { Node = node },
        new PasteMenuItem { Node = node },
        new DeleteMenuItem { Text = L.TmsConfig__ContextMenu_DeleteSelected, Node = node, DeleteOptions = DeleteOptions.Selected },
        new DeleteMenuItem { Text = L.TmsConfig__ContextMenu_DeleteSelectedAndFollowing,
                            Node = node,
                            DeleteOptions = DeleteOptions.SelectedAndFollowing
                            }
      }
    });

    // Only one of Allow or Restrict is offered, depending on the node's current Disabled flag.
    if (node.Disabled)
    {
      _menuItems.Add(new AllowMenuItem { Node = node });
    }
    else
    {
      _menuItems.Add(new RestrictMenuItem { Node = node });
    }

    _menuItems.Add(new ExpandBranchMenuItem { Node = node });

    _menuItems.Add(new MoveMenuItem
    {
      Text = L.TmsConfig__ContextMenu_MoveUp,
      Direction = MoveDirection.Up,
      Node = node
    });

    _menuItems.Add(new MoveMenuItem
    {
      Text = L.TmsConfig__ContextMenu_MoveDown,
      Direction = MoveDirection.Down,
      Node = node
    });
  }

  /// <summary>
  /// Поиск зависимых компонентов для добавления в контекстное меню
  /// </summary>
  private List<TreeContextMenuItem>? GetAddMenuItems(CfTreeNode rootNode)
  {
    // A node whose tag is not in the schema gets a null Add submenu. Otherwise each dependency tag
    // becomes an Add item, with three exceptions: tags missing from the schema, tags allowed once
    // that the node already has as a child, and every tag when the node's own tag allows a single
    // child and one already exists. Example: dependencies A, B and C, where B and C have Branch X,
    // yield A plus a submenu X holding B and C.
    if (!_tagsDict.TryGetValue(rootNode.Name, out var tagData))
      return null;

    Dictionary<string, TreeContextMenuItem> itemsDict = new();

    foreach (var newNodeTag in tagData.NodeData.Dependencies)
    {
      if (!_tagsDict.TryGetValue(newNodeTag, out var newNodeTagData))
        continue;

      if (rootNode.Children != null && newNodeTagData.NodeData.OneNodeOfTypeAllowed &&
          rootNode.Children.Any(ch => ch.Name.Equals(newNodeTag)))
        continue;

      if (tagData.NodeData.OneChildAllowed && rootNode.Children?.Any() == true)
        continue;

      var newItem = new AddMenuItem
      {
        Text = newNodeTagData.DisplayName.ValueOrFirst(LangCode),
        Tag = newNodeTag,
        Node = rootNode
      };
      var branch = newNodeTagData.NodeData.Branch;

      if (string.IsNullOrEmpty(branch))
      {
        itemsDict.Add(newNodeTag, newItem);
        continue;
      }

      // Items with a branch are grouped under one submenu per branch tag. The submenu is created
      // on first use and titled with the branch tag's display name; the item is dropped if the
      // branch tag is not in the schema.
      if (itemsDict.TryGetValue(branch, out var branchItem))
      {
        branchItem.Children?.Add(newItem);
        continue;
      }

      if (!_tagsDict.TryGetValue(branch, out var branchData))
        continue;

      TreeContextMenuItem newBranchItem = new()
      {
        Text = branchData.DisplayName.ValueOrFirst(LangCode),
        Children = new() { newItem }
      };
      itemsDict.Add(branch, newBranchItem);
    }
    return itemsDict.Values.ToList();
  }

  /// <summary>
  /// Рекурсивный поиск максимального количества дочерних элементов меню
  /// </summary>
  private int GetMaxMenuChildren(List<TreeContextMenuItem> menu)
  {
    // Returns the largest row count found in any submenu, used as the menu height in rows; an
    // empty menu counts as 0. The count of top-level items is not itself among the candidates,
    // only the results of GetMaxMenuItemChildren for each item.
    if (!menu.Any()) return 0;

    var childrenSizes = new List<int>(menu.Select(GetMaxMenuItemChildren));
    return childrenSizes.Max();
  }

  /// <summary>
  /// Рекурсивный поиск максимального количества дочерних элементов следующего подменю
  /// </summary>
  private int GetMaxMenuItemChildren(TreeContextMenuItem item)
  {
    // Returns the larger of this item's direct child count and the value for any descendant; a
    // leaf returns 0. Example: an item with 3 children, one of which has 7 children, gives 7.
    var childrenList = item.Children;

    if (childrenList == null)
      return 0;

    var childrenSizes = new List<int> { childrenList.Count };
    childrenSizes.AddRange(childrenList.Select(GetMaxMenuItemChildren));
    return childrenSizes.Max();
  }

  #endregion

  #region Общие методы

  /// <summary>
  /// Runs on every parameter set but acts only when PipeName has changed since the last load. The
  /// order is: release the grab on the old pipe, pick or create the per-pipe UI context, offer to
  /// save pending edits to the old pipe, reload both trees for the new pipe, then grab the new
  /// pipe.
  /// </summary>
  protected override async Task OnParametersSetAsync()
  {
    // Если название канала БД не изменилось, то выходим
    if (_lastPipeName.Equals(PipeName)) return;

    if (!string.IsNullOrEmpty(_lastPipeName))
    {
      // Если уже был получен исходный pipename, то отменяем захват
      EditGrab(_lastPipeName, false);
    }

    if (PipeName != string.Empty)
    {
      // Запрашиваем контекст для нужного pipename
      if (UserContext.TmsConfigContexts.TryGetValue(PipeName, out var context))
      {
        // Контекст для данного pipename существует
        _currentContext = context;
      }
      else
      {
        // Создаем новый контекст и добавляем в словарь
        _currentContext = new TmsConfigContext();
        // The new context is registered under the pipe name so that later visits to this pipe find
        // it in TmsConfigContexts.
        await UserContext.SetNamedContext(PipeName, _currentContext);
      }

      // The splitter state is applied in OnAfterRender, after rendering has given the splitter
      // reference a value.
      _shouldGetContext = true;
    }

    // Сохраняем при необходимости
    var newPipeName = PipeName;
    // SaveAll and the tree savers read PipeName, so it is temporarily set back to the old name;
    // pending edits then go to the files they were loaded from. The finally block restores the new
    // name even if saving throws.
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

    // После получения нового имени канала загружаем дерево заново
    _cfTreeNodes.Clear();
    await LoadAll();

    // Захватываем ресурс для нового pipename
    if (!string.IsNullOrEmpty(PipeName))
    {
      EditGrab(PipeName, true);
    }
  }

  /// <summary>
  /// Loads the time zone list and the schema once per component. The schema file is fetched from
  /// the server's base path into a temporary file, parsed, and the temporary file is deleted. Any
  /// failure shows one load-error toast and leaves _tagsDict as far as parsing got; menus and
  /// property grids are then empty for every tag it lacks.
  /// </summary>
  protected override async Task OnInitializedAsync()
  {
    _wait = true;

    try
    {
      _waitString = L.TmsConfig__LoadingDictionary;

      // 1. Download tms_hlp.ini
      _timeZonesList = await OikConn.CfsApi.GetTimezones();

      var fileName = "tms_hlp.ini";
      var tmsSchemaFile = Path.Combine(await OikConn.CfsApi.GetBasePath(), fileName);

      var localSchema = Path.Combine(Utils.DirectoriesUtil.TempPath, fileName);
      await OikConn.CfsApi.GetFile(localSchema, tmsSchemaFile, 20000);

      // 2. Read tms_hlp.ini
      using var ini = new IniManager(localSchema);

      _tagsDict = new Dictionary<string, TagData>();

      // The __Nodes__ section lists every tag with its Russian display name; GetTagData reads each
      // tag's own section for the rest.
      var nodesScm = ini.GetPrivateSection("__Nodes__");
      foreach (var (key, value) in nodesScm)
      {
        var tmpTagData = new TagData { DisplayName = { ["ru"] = value } };
        GetTagData(ini, key, tmpTagData);
        // Only tags usable always or optionally and not marked for developers are kept. Nodes and
        // properties with any other tag get no menu entries, no properties and empty labels.
        if (tmpTagData is { UsageType: TagUsageType.Always or TagUsageType.Optional, Developer: false })
        {
          // Tags that have properties get the two keys written by
          // SetChangePropertyTimestampAndSignature appended to their property list. These keys
          // appear in the grid only if they also have entries in _tagsDict.
          if (tmpTagData.NodeData.PropTags.Any())
          {
            tmpTagData.NodeData.PropTags.Add("g:cht");
            tmpTagData.NodeData.PropTags.Add("g:chu");
          }
          _tagsDict[key] = tmpTagData;
        }
      }

      File.Delete(localSchema);
    }
    catch (Exception)
    {
      PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
    }
    finally
    {
      _wait = false;
    }
  }

  /// <summary>
  /// Applies the saved splitter layout after a pipe switch, or on the first render when a pipe is
  /// set; in every other case it returns at once.
  /// </summary>
  protected override void OnAfterRender(bool firstRender)
  {
    // Если контекст не требуется или это не первый рендер, выходим
    if (!_shouldGetContext && (!firstRender || PipeName == string.Empty))
      return;

    if (_currentContext?.SplitterState is not null)
    {
      Splitter?.SetState(_currentContext.SplitterState);
    }

    _shouldGetContext = false;
  }

  /// <summary>
  /// After each resize, stores the splitter layout in the current pipe's context and persists the
  /// user context.
  /// </summary>
  private async Task OnSplitterResize()
  {
    if (Splitter is not null)
    {
      _currentContext.SplitterState = Splitter.GetState();
      await UserContext.SaveContext();
    }
  }

  /// <summary>
  /// Jumps to a search result: closes the search panel, expands exactly the path from the root to
  /// the node (every other row collapses), selects the node and shows its properties.
  /// </summary>
  private async Task OnGotoClick(CfTreeNode clickedNode)
  {
    _searchVisible = false;

    var expandedNodes = ExpandUpToNode(clickedNode);
    await UpdateExpandedState(expandedNodes);
    _selectedItems = new List<CfTreeNode>() { clickedNode };
    GetSelectedNodeProps(clickedNode);
  }

  /// <summary>
  /// On disposal, offers to save pending edits, releases the edit grab on the pipe and then lets
  /// the base class finish.
  /// </summary>
  protected override async ValueTask DisposeAsyncCore()
  {
    await SaveIfDirtyWithQuestion();

    if (!string.IsNullOrEmpty(PipeName))
    {
      EditGrab(PipeName, false);
    }

    await base.DisposeAsyncCore();
  }

  #endregion

  #region Поиск

  /// <summary>
  /// Searches the forest by text and, with a '#TC', '#TT', '#TI' or '#PU' prefix, also by telemetry
  /// address. Example: '#TC1:2:5' means a status point with channel 1, RTU 2 and point 5. The point
  /// found by walking the TM structure is listed first, followed by every node whose gathered
  /// address or property values match. The results replace _searchResult, and a toast reports how
  /// many were found.
  /// </summary>
  private void PerformSearch()
  {
    _searchText = _searchText.Trim();
    if (string.IsNullOrEmpty(_searchText))
      return;

    var searchItems = new List<TmsConfigSearch.SearchItem>();

    var searchType = 0;
    var ch = 0;
    var rtu = 0;
    var point = 0;

    if (_searchText.StartsWith('#'))
    {
      if (_searchText.StartsWith("#TC")) searchType = Consts.TmTypeStatus;
      else if (_searchText.StartsWith("#TT")) searchType = Consts.TmTypeAnalog;
      if (_searchText.StartsWith("#TI") || _searchText.StartsWith("#PU")) searchType = Consts.TmTypeAccum;

      // The text after the three-character prefix is split on ':'. Anything other than exactly
      // three parts turns the address search off, so '#TC1:2' is searched only as plain text.
      // Parts that fail to parse become 0.
      var searchTag = _searchText[Math.Min(3, _searchText.Length)..].Split(':');
      if (searchTag.Length == 3)
      {
        int.TryParse(searchTag[0], out ch);
        int.TryParse(searchTag[1], out rtu);
        int.TryParse(searchTag[2], out point);
      }
      else
      {
        searchType = 0;
      }

      // A '#' prefix other than the four above leaves the type at 0, so only the text match below
      // can find anything.
      if (searchType != 0)
      {
        var (node, name) = FindNodeInStructByTmAddress(searchType, ch, rtu, point);
        if (node is not null)
        {
          var (typeString, nameString, _) = GetNodeInfo(node);
          searchItems.Add(new TmsConfigSearch.SearchItem { Node = node, Text = $"{typeString} {nameString}" });
        }
      }
    }

    // The whole search text, prefix included, is also matched as a substring of property values.
    searchItems.AddRange(FindNodesByTmAddressOrText(_cfTreeNodes, searchType, ch, rtu, point, _searchText).Select(
      x =>
      {
        var (typeString, nameString, _) = GetNodeInfo(x);
        return new TmsConfigSearch.SearchItem { Node = x, Text = $"{typeString} {nameString}" };
      }
    ));

    PopupService.ShowToast(string.Format(L.TmsConfig__Message_ConfigurationObjectsFound, searchItems.Count));

    _searchResult = searchItems;
  }

  #endregion

  private void OnShowOptionalClick()
  {
    // Flipping the flag rebuilds the grid for the selected node so that optional properties appear
    // or disappear at once.
    _showOptional = !_showOptional;

    // Обновляем свойства
    if (_selectedItems.Any())
      GetSelectedNodeProps(_selectedItems.First());
  }

  /// <summary>
  /// Walks the whole forest depth first. For a node with properties, each schema-known property
  /// adds to the node's address through CheckPropForTmAddress (a later property overwrites earlier
  /// parts) and is tested for a case-sensitive substring match with the text. The node also matches
  /// when its gathered address has a non-zero type equal to tmType and the same channel, RTU and
  /// point, so a tmType of 0 never matches by address.
  /// </summary>
  private List<CfTreeNode> FindNodesByTmAddressOrText(List<CfTreeNode> nodes, int tmType, int ch, int rtu,
    int point, string text)
  {
    var nodesFound = new List<CfTreeNode>();
    foreach (var node in nodes)
    {
      if (node.CfProperties != null)
      {
        var checkedTmType = 0;
        var checkedCh = 0;
        var checkedRtu = 0;
        var checkedPoint = 0;
        foreach (var (prop, value) in node.CfProperties)
        {
          if (_tagsDict.TryGetValue(prop, out var propTag))
          {
            CheckPropForTmAddress(propTag, value, ref checkedTmType, ref checkedCh, ref checkedRtu,
              ref checkedPoint);
            if (value.Contains(text))
              nodesFound.Add(node);
          }
        }

        if (checkedTmType != 0 &&
            checkedTmType == tmType && checkedCh == ch && checkedRtu == rtu && checkedPoint == point)
          nodesFound.Add(node);
      }

      if (node.Children != null && node.Children.Any())
      {
        var nodeResult = FindNodesByTmAddressOrText(node.Children, tmType, ch, rtu, point, text);
        nodesFound.AddRange(nodeResult);
      }
    }
    return nodesFound;
  }

  /// <summary>
  /// Finds, under an RTU node, the first point node of the requested type. Group nodes (STATUSES,
  /// ANALOGS or ACCUMS) are searched recursively, and point nodes are tested with
  /// CheckNodeForNameAndParam against the point tag, its point property and the point number.
  /// Example for status point 5: RTU, then STATUSES, then STATUS with StatusPoint '5'. Children
  /// with other names are skipped, and an unknown tmType finds nothing.
  /// </summary>
  private static CfTreeNode? CheckNodeChildrenForTypeAndPoint(CfTreeNode node, int tmType, int point)
  {
    CfTreeNode? resNode = null;
    if (node.Children == null)
      return resNode;

    foreach (var child in node.Children)
    {
      switch (tmType)
      {
        case Consts.TmTypeStatus:
        {
          if (child.Name.Equals(Consts.Statuses))
          {
            resNode = CheckNodeChildrenForTypeAndPoint(child, tmType, point);
            if (resNode is not null) return resNode;
          }
          else if (child.CheckNodeForNameAndParam(Consts.Status, Consts.StatusPoint, point.ToString()))
          {
            return child;
          }

          break;
        }

        case Consts.TmTypeAnalog:
        {
          if (child.Name.Equals(Consts.Analogs))
          {
            resNode = CheckNodeChildrenForTypeAndPoint(child, tmType, point);
            if (resNode is not null) return resNode;
          }
          else if (child.CheckNodeForNameAndParam(Consts.Analog, Consts.AnalogPoint, point.ToString()))
          {
            return child;
          }

          break;
        }

        case Consts.TmTypeAccum:
        {
          if (child.Name.Equals(Consts.Accums))
          {
            resNode = CheckNodeChildrenForTypeAndPoint(child, tmType, point);
            if (resNode is not null) return resNode;
          }
          else if (child.CheckNodeForNameAndParam(Consts.Accum, Consts.AccumPoint, point.ToString()))
          {
            return child;
          }

          break;
        }
      }
    }
    return resNode;
  }

  /// <summary>
  /// Looks up a point by channel, RTU and point number in the tms tree. Only the first top-level
  /// CHANNEL node that passes the channel check is examined, because the outer loop ends after it.
  /// Within it, the first point found under a passing RTU is returned together with its name
  /// property, or an empty name if that property is absent. Returns null and an empty string when
  /// nothing matches or the tree is not loaded.
  /// </summary>
  private (CfTreeNode? pointNode, string pointName) FindNodeInStructByTmAddress(int tmType, int ch, int rtu,
    int point)
  {
    if (_tmsTreeNodes is not null)
    {
      foreach (var channelNode in _tmsTreeNodes.Where(node => node.CheckNodeForNameAndParam(Consts.Channel, Consts.ChannelNum, $"{ch}")))
      {
        if (channelNode.Children == null) break;
        var pointNodes = channelNode.Children.Where(child => child.CheckNodeForNameAndParam(Consts.Rtu, Consts.RtuNum, $"{rtu}")).Select(child => CheckNodeChildrenForTypeAndPoint(child, tmType, point)).Where(pointNode => pointNode is not null);

        foreach (var pointNode in pointNodes)
        {
          switch (tmType)
          {
            case Consts.TmTypeStatus:
              return (pointNode, pointNode?.CfProperties.ValueOrDefault(Consts.StatusName, string.Empty));

            case Consts.TmTypeAnalog:
              return (pointNode, pointNode?.CfProperties.ValueOrDefault(Consts.AnalogName, string.Empty));

            case Consts.TmTypeAccum:
              return (pointNode, pointNode?.CfProperties.ValueOrDefault(Consts.AccumName, string.Empty));
          }
        }
        break;
      }
    }
    return (null, string.Empty);
  }

  /// <summary>
  /// Folds one property value into an address being gathered. A non-zero schema TmType sets the
  /// type, and the search type decides which part the value fills: 1 parses 'ch:rtu:point' (for
  /// example '1:2:5'), 2 the channel, 3 the RTU, 4 the point, 7 the type from the first
  /// space-separated token. A failed int.TryParse writes 0 into its part; any other search type
  /// leaves all parts unchanged.
  /// </summary>
  private static void CheckPropForTmAddress(TagData propTag, string value, ref int tmType, ref int ch, ref int rtu, ref int point)
  {
    if (propTag.PropertyData.TmType != 0)
      tmType = propTag.PropertyData.TmType;

    switch (propTag.PropertyData.SearchType)
    {
      case Consts.SearchTypeChRtuPoint:
        var numbers = value.Split(':', StringSplitOptions.RemoveEmptyEntries);
        if (numbers.Length == 3)
        {
          int.TryParse(numbers[0], out ch);
          int.TryParse(numbers[1], out rtu);
          int.TryParse(numbers[2], out point);
        }
        break;

      case Consts.SearchTypeCh:
        int.TryParse(value, out ch);
        break;

      case Consts.SearchTypeRtu:
        int.TryParse(value, out rtu);
        break;

      case Consts.SearchTypePoint:
        int.TryParse(value, out point);
        break;

      case Consts.SearchTypeTmType:
        var nums = value.Split(' ', StringSplitOptions.None);
        if (nums.Length != 0)
        {
          int.TryParse(nums[0], out tmType);
        }
        break;
    }
  }

  /// <summary>
  /// Builds a node's label for search results, delete prompts and toasts. The type is the tag's
  /// display name in the current language. The name joins every key or display property that has a
  /// value, each as a space followed by prefix, value and postfix. Example: a key property with
  /// prefix 'N' and value '5' adds ' N5'. An unknown tag gives empty strings, and a node without
  /// properties gives only the type and the image.
  /// </summary>
  private (string typeString, string nameString, string pic) GetNodeInfo(CfTreeNode aNode)
  {
    var typeString = string.Empty;
    var nameString = string.Empty;
    var pic = string.Empty;

    var ch = 0;
    var rtu = -1;
    var point = 0;
    var port = 0;

    if (!_tagsDict.TryGetValue(aNode.Name, out var currTagData))
      return (typeString, nameString, pic);

    typeString = currTagData.DisplayName.ValueOrFirst(LangCode);
    pic = currTagData.NodeData.ImageDataUri;

    if (aNode.CfProperties == null)
      return (typeString, nameString, pic);

    foreach (var propKey in currTagData.NodeData.PropTags)
    {
      if (!_tagsDict.TryGetValue(propKey, out var propData))
        continue;

      if (!aNode.CfProperties.TryGetValue(propKey, out var propValue))
        continue;

      CheckPropForTmAddress(propData, propValue, ref ch, ref rtu, ref point, ref port);

      if (propData.PropertyData.KeyProp || propData.PropertyData.DispProp)
      {
        if (string.IsNullOrEmpty(propValue))
          continue;

        var prefix = propData.LocalizedPropertyData.ValueOrFirst(LangCode).Prefix;
        var postfix = propData.LocalizedPropertyData.ValueOrFirst(LangCode).Postfix;
        if (ch != 0 && rtu >= 0 && point > 0 && port > 0)
        {
          var addString = FindNodeInStructByTmAddress(ch, rtu, point, port).pointName;
          if (!string.IsNullOrEmpty(addString))
          {
            propValue += $" {addString}";
          }
        }

        nameString += $" {prefix}{propValue}{postfix}";
      }
    }
    return (typeString, nameString, pic);
  }

  /// <summary>
  /// Converts a grid value to its stored text according to the property's schema type. Text types
  /// are trimmed, and StringNoBlanks also loses every space. Numbers need a non-null int, and
  /// decimals use invariant F10, so 1.5 becomes '1.5000000000'. Null comes back for an unknown tag,
  /// an empty numeric field or any other type; OnPropertiesChange then skips the property and
  /// MultiplyProperty removes it from the siblings.
  /// </summary>
  private (string? value, TagData? tag) PropToString(IPropertyGridProperty prop)
  {
    string? res = null;

    if (!_tagsDict.TryGetValue(prop.Name, out var currTag))
      return (res, currTag);

    string? resString = null;
    switch ((PropTypes)currTag.PropertyData.PropType)
    {
      case PropTypes.String:
      case PropTypes.ChoiceDistinct:
      case PropTypes.ChoiceCustom:
      case PropTypes.File:
      case PropTypes.Directory:
      case PropTypes.Free:
        resString = $"{prop.Value}".Trim();
        break;

      case PropTypes.StringNoBlanks:
        resString = $"{prop.Value}".Replace(" ", "").Trim();
        break;

      case PropTypes.Number:
      case PropTypes.NumberWithLimits:
        if (prop.Value is int i) resString = $"{i}";
        break;

      case PropTypes.DecimalNumber:
        if (prop.Value is float f) resString = f.ToString(Consts.Fformat, CultureInfo.InvariantCulture);
        break;
    }

    if (resString is not null)
    {
      res = resString;
    }

    return (res, currTag);
  }

  /// <summary>
  /// Reports whether newValue for propName would be unique. Without a parent, only key properties
  /// are checked, within the subtree of the nearest ancestor whose tag has UnLevel set; with no
  /// such ancestor, or for a non-key property, the result is true. The search compares nodes with
  /// the edited node's tag, skips the node itself and does not descend below such nodes. Example:
  /// two same-tag nodes under that ancestor both set to '1' makes the second one fail.
  /// </summary>
  private bool CheckUniqueness(CfTreeNode editedNode, string propName, string newValue, CfTreeNode? parent = null)
  {
    CfTreeNode? start = null;
    if (parent is null)
    {
      if (_tagsDict.TryGetValue(propName, out var tagData) && tagData.PropertyData.KeyProp)
      {
        start = editedNode.Parent;
        while (start is not null)
        {
          if (_tagsDict.TryGetValue(start.Name, out var tag))
          {
            if (tag.NodeData.UnLevel)
              break;
          }

          start = start.Parent;
        }
      }
    }
    else
    {
      start = parent;
    }

    if (start?.Children is null)
      return true;

    foreach (var child in start.Children)
    {
      if (child.Name.Equals(editedNode.Name))
      {
        if (child == editedNode || child.CfProperties == null ||
            !child.CfProperties.TryGetValue(propName, out var childValue) || !childValue.Equals(newValue))
          continue;

        return false;
      }

      if (!CheckUniqueness(editedNode, propName, newValue, child))
        return false;
    }
    return true;
  }

  /// <summary>
  /// Lists the node's ancestors from the root down, then the node, then all its descendants in
  /// depth-first pre-order; only the outermost call adds ancestors. ExpandBranch and PasteNode take
  /// the first Consts.MaxExpand entries, so in a very large subtree the deepest or last nodes are
  /// cut off first.
  /// </summary>
  private static List<CfTreeNode> GetNodesSubtree(CfTreeNode aNode, bool start = true)
  {
    // Сначала добавляем саму ноду, для сохранения сортировки по принципу очереди
    var result = new List<CfTreeNode> { aNode };

    // Если необходимо проверить родителей, то добавляем их в начало
    if (start)
    {
      for (var parent = aNode.Parent; parent != null; parent = parent.Parent)
      {
        result.Insert(0, parent);
      }
    }

    if (aNode.Children == null) return result;
    foreach (var child in aNode.Children)
    {
      result.AddRange(GetNodesSubtree(child, false));
    }

    return result;
  }

  /// <summary>
  /// Returns the path with the root first and the node last; for example TM_SERVER, then a channel
  /// node, then the clicked RTU.
  /// </summary>
  private static List<CfTreeNode> ExpandUpToNode(CfTreeNode node)
  {
    List<CfTreeNode> resultList = new() { node };

    var parent = node.Parent;
    while (parent is not null)
    {
      resultList.Add(parent);
      parent = parent.Parent;
    }
    resultList.Reverse();

    return resultList;
  }

  /// <summary>
  /// Removes, in this node and all its descendants, every property value that fails
  /// CheckUniqueness, so that a pasted copy does not duplicate key values already in the tree. The
  /// keys are collected first because a dictionary cannot be changed while it is being enumerated.
  /// </summary>
  private void CascadingRemoveNotUniqueProps(CfTreeNode aNode)
  {
    if (aNode.CfProperties is not null)
    {
      var removeProps = new List<string>();
      foreach (var prop in aNode.CfProperties)
      {
        if (!CheckUniqueness(aNode, prop.Key, prop.Value))
        {
          removeProps.Add(prop.Key);
        }
      }

      foreach (var removeProp in removeProps)
      {
        aNode.CfProperties.Remove(removeProp);
      }
    }

    if (aNode.Children is not null)
    {
      foreach (var child in aNode.Children)
      {
        CascadingRemoveNotUniqueProps(child);
      }
    }
  }

  /// <summary>
  /// Orders two nodes by one property for SortByProperty. String types compare ordinally, with a
  /// missing value treated as empty. Integer types compare by parsed value, with an unparsable or
  /// missing value treated as 0. Every other type compares as equal.
  /// </summary>
  private static int CompareNodesByProp(CfTreeNode x, CfTreeNode y, string propName, TagData tagData)
  {
    var comp = 0;
    switch ((PropTypes)tagData.PropertyData.PropType)
    {
      case PropTypes.String:
      case PropTypes.StringNoBlanks:
        var xStr = x.CfProperties.GetValueOrDefault(propName, string.Empty);
        var yStr = y.CfProperties.GetValueOrDefault(propName, string.Empty);
        comp = string.Compare(xStr, yStr, StringComparison.Ordinal);
        break;

      case PropTypes.Number:
      case PropTypes.NumberWithLimits:
        int.TryParse(x.CfProperties.GetValueOrDefault(propName, string.Empty), out var xNum);
        int.TryParse(y.CfProperties.GetValueOrDefault(propName, string.Empty), out var yNum);
        comp = xNum - yNum;
        break;
    }
    return comp;
  }

  /// <summary>
  ///   Считывает свойства выбранного в дереве варианта
  /// </summary>
  private void OnRowSelected(TreeListRowClickEventArgs args)
  {
    // Rows bound to anything but a CfTreeNode are ignored.
    if (args.Item is not CfTreeNode node)
      return;

    GetSelectedNodeProps(node);
  }

  /// <summary>
  /// Refreshes the grid for a node. An unknown tag or a root node leaves the previous properties in
  /// place.
  /// </summary>
  private void GetSelectedNodeProps(CfTreeNode node)
  {
    if (!_tagsDict.TryGetValue(node.Name, out var tagData))
      return;

    if (node.Parent is not null)
    {
      _properties = GetNodeProperties(node, tagData);
    }
  }

  /// <summary>
  ///   Считывает выбранный в дереве вариант
  /// </summary>
  /// <param name="node">Выбранный элемент</param>
  /// <param name="tagData">Его шаблон (класс)</param>
  private List<IPropertyGridProperty> GetNodeProperties(CfTreeNode node, TagData tagData)
  {
    var props = new List<IPropertyGridProperty>();

    // Для выбранного в дереве варианта (класса) проходим по всем , которые он использует
    if (node.Parent == null)
    {
      return props;
    }

    // Walks the node tag's property list in schema order, which becomes the grid's row order;
    // property tags missing from the schema are skipped.
    foreach (var propKey in tagData.NodeData.PropTags)
    {
      if (!_tagsDict.TryGetValue(propKey, out var propertyTag))
        continue;

      // Для опциональных параметров - проверяем, нужно ли их выводить
      if (propertyTag.UsageType == TagUsageType.Optional && !_showOptional)
      {
        continue;
      }

      // 1. Получить "шаблон" текущего параметра с моими данными
      var pName = _tagsDict[propKey].DisplayName.ValueOrFirst(LangCode);
      // A display name containing '---' sets the shared schema entry's type to None, so this build
      // and every later one skip that property.
      if (pName.Contains("---")) propertyTag.PropertyData.PropType = 0;

      // (!) Значение параметра берется из файла конфигурации, если указан
      var pValueString = node.CfProperties.ValueOrDefault(propKey,
        // (!) Или устанавливается по умолчанию из шаблона
        propertyTag.LocalizedPropertyData.ValueOrFirst(LangCode).DefValue);

      // 5. Привести тип в соответствие с шаблонным контролом
      var type = (PropTypes)propertyTag.PropertyData.PropType;

      // Types with no case here, such as Computer, produce no row.
      switch (type)
      {
        case PropTypes.None:
          continue;

        case PropTypes.String:
        case PropTypes.StringNoBlanks:
        case PropTypes.File:
        case PropTypes.Directory:
          // Properties whose display name contains 'password' or 'пароль' (first letter in either
          // case) are flagged with IsPassword.
          var isPassword = Regex.IsMatch(pName, @"([pP]assword|[пП]ароль)");

          var option = new PropertyGridStringPropertyOptions
          {
            Name = propKey,
            DisplayName = pName,
            Enabled = propertyTag.PropertyData.PropType != 0,
            IsPassword = isPassword,
            HasMenu = true
          };

          var propertyString = new PropertyGridPropertyString(pValueString, option);
          props.Add(propertyString);
          continue;

        case PropTypes.Number:
        case PropTypes.NumberWithLimits:
          var intProp = GetIntProperty(propKey, pValueString, propertyTag, type, ModifyAllowed);
          props.Add(intProp);
          continue;

        case PropTypes.ChoiceDistinct:
        case PropTypes.ChoiceCustom:
          var choicesList = propertyTag.LocalizedPropertyData.ValueOrFirst(LangCode).Choices;

          // Choice properties whose two choices read like '- (no)' and '+ (yes)' become a
          // two-value checkbox; every other choice list becomes a selector.
          var selectorProp = IsValuesCheckboxProp(choicesList, (PropTypes)propertyTag.PropertyData.PropType)
            ? GetSwitchProperty(propKey, pValueString, propertyTag, ModifyAllowed)
            : GetSelectorProperty(propKey, pValueString, propertyTag, choicesList, ModifyAllowed);

          props.Add(selectorProp);
          continue;

        case PropTypes.DecimalNumber:
          var floatProp = GetFloatProperty(propKey, pValueString, propertyTag, ModifyAllowed);
          props.Add(floatProp);
          continue;

        case PropTypes.Free:
          var freeChoices = propertyTag.LocalizedPropertyData.ValueOrFirst(LangCode).Choices;

          // For the free type, a choice list containing 'Multistring' selects a multiline text
          // area, and any other list selects a selector.
          var freeProp = freeChoices.Contains("Multistring")
            ? GetTextAreaProperty(propKey, pValueString, propertyTag, ModifyAllowed)
            : GetSelectorProperty(propKey, pValueString, propertyTag, freeChoices, ModifyAllowed);

          props.Add(freeProp);
          continue;

        // Fixed values are shown as info strings, for which OnPropertyMenuClick offers no menu
        // items.
        case PropTypes.Fixed:
          var info = new PropertyGridPropertyOptions
            { Name = propKey, DisplayName = _tagsDict[propKey].DisplayName.ValueOrFirst(LangCode), Enabled = true };
          var infoProp = new PropertyGridPropertyInfoString(pValueString, info);
          props.Add(infoProp);
          continue;
      }
    }
    return props;
  }

  #region Методы заполнения свойства

  /// <summary>
  /// An empty or non-numeric stored value becomes a null grid value. The LimLo and LimHi limits
  /// apply only to the limited number type, and both are 0 when the schema omits them.
  /// </summary>
  private IPropertyGridProperty GetIntProperty(string propertyName, string valueString, TagData tagData,
    PropTypes propertyType, bool enabled)
  {
    int? value = int.TryParse(valueString, out var intVal) ? intVal : null;
    var res = new PropertyGridPropertyNumeric<int?>();
    var option = new PropertyGridNumericPropertyOptions<int?>
    {
      Name = propertyName, DisplayName = tagData.DisplayName.ValueOrFirst(LangCode), Enabled = enabled,
      HasMenu = true
    };
    if (propertyType == PropTypes.NumberWithLimits)
    {
      option.MinimumValue = tagData.PropertyData.LimLo;
      option.MaximumValue = tagData.PropertyData.LimHi;
    }
    res.Initialize(value, option);
    return res;
  }

  /// <summary>
  /// Picks the stored strings for the two checkbox states from the choices. The last choice
  /// starting with '-' becomes the off value and the last starting with '+' the on value, with bare
  /// '-' and '+' as fallbacks. Example: the choices '- (no)' and '+ (yes)' are stored exactly as
  /// written.
  /// </summary>
  private IPropertyGridProperty GetSwitchProperty(string propertyName, string valueString, TagData tagData,
    bool enabled)
  {
    var choicesList = tagData.LocalizedPropertyData.ValueOrFirst(LangCode).Choices;
    var noValue = "-";
    var yesValue = "+";
    foreach (var choice in choicesList)
    {
      if (choice.StartsWith("-"))
      {
        noValue = choice;
      }
      else if (choice.StartsWith("+"))
      {
        yesValue = choice;
      }
    }
    var res = new PropertyGridPropertyValuesCheckbox();
    var option = new PropertyGridValuesCheckboxProperty
    {
      Name = propertyName,
      DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
      Enabled = enabled,
      HasMenu = true,
      NoValue = noValue,
      YesValue = yesValue
    };

    res.Initialize(valueString, option);
    return res;
  }

  /// <summary>
  /// Builds selector options from the choice list, and plain choices serve as both text and value.
  /// A choice starting with '&lt;' is a generator, and the first generator that applies ends the
  /// list. '&lt;tzones&gt;' adds the server time zones, and '&lt;files&gt;' followed by a directory
  /// adds the file names in that directory. '&lt;TAG;pattern&gt;' adds one value for each child of
  /// the first top-level tms node named TAG whose properties fill every %Name% placeholder in the
  /// pattern.
  /// </summary>
  private IPropertyGridProperty GetSelectorProperty(string propertyName, string valueString, TagData tagData,
    List<string> choices, bool enabled)
  {
    var options = new List<TextValueItem<string>>();
    foreach (var choice in choices)
    {
      if (_cfTreeNodes is not null && choice.StartsWith("<"))
      {
        if (choice.Equals(Consts.TZones) && _timeZonesList is not null)
        {
          options.AddRange(_timeZonesList.Select(tmpTimezone =>
            new TextValueItem<string>
            {
              Value = tmpTimezone,
              Text = tmpTimezone
            }));
          break;
        }
        if (choice.StartsWith(Consts.Files) && OikConn is not null)
        {
          var dirTask = OikConn.CfsApi.GetFilesInDirectory(choice[Consts.Files.Length..]);
          while (!dirTask.IsCompleted)
          {
          }
          options.AddRange(dirTask.Result.Select(fileName =>
            new TextValueItem<string>
            {
              Value = fileName,
              Text = fileName
            }));
          break;
        }

        // Example: '<T;%A%-%B%>' splits into 'T' and '%A%-%B%'. A child with A '1' and B '2'
        // yields '1-2', while a child missing B yields nothing. Spaces are removed from every
        // generated value.
        var template = choice.Split(new[] { '<', '>', ';' }, StringSplitOptions.RemoveEmptyEntries);
        if (template.Length > 1 && _tmsTreeNodes is not null)
        {
          var parentNode = _tmsTreeNodes.Find(n => n.Name.Equals(template[0]));

          if (parentNode is not null)
          {
            var rgx = Regex.Matches(template[1], "%(.*?)%");

            foreach (var node in parentNode.Children!)
            {
              var replace = template[1];
              var c = 0;

              foreach (Match match in rgx)
              {
                if (node.CfProperties.TryGetValue(match.Groups[1].Value, out var val))
                {
                  replace = replace.Replace(match.Groups[0].Value, val);
                  c++;
                }
              }

              if (c == rgx.Count)
              {
                replace = replace.Replace(" ", "");
                options.Add(new TextValueItem<string>
                {
                  Value = replace,
                  Text = replace
                });
              }
            }
            break;
          }
        }
      }
      else
      {
        options.Add(new TextValueItem<string>
        {
          Value = choice,
          Text = choice
        });
      }
    }

    var selectorProp = new SelectorProperty<string>
    {
      Value = valueString,
      Options = options
    };

    // The custom-choice type gets an input selector and every other type a plain selector; both
    // receive the same options.
    var res = tagData.PropertyData.PropType == (int)PropTypes.ChoiceCustom
      ? new PropertyGridPropertyInputSelector()
      : new PropertyGridPropertyWithSelector<string>();

    var option = new PropertyGridPropertyOptions
    {
      Name = propertyName, DisplayName = tagData.DisplayName.ValueOrFirst(LangCode), Enabled = enabled,
      HasMenu = true
    };
    res.Initialize(selectorProp, option);

    return res;
  }

  private IPropertyGridProperty GetFloatProperty(string propertyName, string valueString, TagData tagData,
    bool enabled)
  {
    // Parsed with the invariant culture, so a stored '2.5' reads as 2.5 in any culture; unparsable
    // text becomes null.
    float? value = float.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatVal) ? floatVal : null;
    var res = new PropertyGridPropertyNumeric<float?>();
    var option = new PropertyGridNumericPropertyOptions<float?>
      { Name = propertyName, DisplayName = tagData.DisplayName.ValueOrFirst(LangCode), Enabled = enabled, HasMenu = true };
    res.Initialize(value, option);
    return res;
  }

  private IPropertyGridProperty GetTextAreaProperty(string propertyName, string valueString, TagData tagData, bool enabled)
  {
    // Stored multiline text uses Separator as its line break and starts with a Separator. For
    // example, '`a`b' shows as the two lines 'a' and 'b'; OnPropertiesChange and MultiplyProperty
    // apply the reverse encoding.
    var value = valueString.TrimStart(Separator).Replace(Separator, '\n');
    var option = new PropertyGridStringPropertyOptions { Name = propertyName, DisplayName = tagData.DisplayName.ValueOrFirst(LangCode), Enabled = enabled, HasMenu = true };
    var res = new PropertyGridPropertyMultiline(value, option);
    return res;
  }

  #endregion

  /// <summary>
  /// True only for non-custom choice lists of exactly two entries, each containing '-' or '+'
  /// followed by optional spaces and '(нет)'/'(no)' or '(да)'/'(yes)'.
  /// </summary>
  private static bool IsValuesCheckboxProp(List<string> choices, PropTypes type)
  {
    var noRegex = new Regex("\\-\\s*\\((нет|no)\\)", RegexOptions.Compiled);
    var yesRegex = new Regex("\\+\\s*\\((да|yes)\\)", RegexOptions.Compiled);
    return type != PropTypes.ChoiceCustom && choices.Count == 2 && choices.All(x => noRegex.IsMatch(x) || yesRegex.IsMatch(x));
  }

  /// <summary>
  /// Rebuilds the forest. The two files load independently, so a failure in one still shows the
  /// other, and a tree that failed to load becomes an empty list under its root. Error messages are
  /// concatenated; if their text contains 'Code: 2' or its Russian form, nothing is reported, and
  /// otherwise a toast and a log entry follow. _isDirty is cleared because the trees in memory now
  /// match the files.
  /// </summary>
  private async Task LoadAll()
  {
    _wait = true;
    var errString = "";

    var cfTreeNodes = new List<CfTreeNode>
        {
          new("TM_SERVER", null),
          new("TELEMETRY", null)
        };

    _tmsTreeNodes = null;
    _tmsOrigFlatList = null;
    _hwTreeNodes = null;
    _hwOrigFlatList = null;

    try
    {
      _waitString = L.TmsConfig__LoadingTmTree;
      // InvokeAsync(StateHasChanged) lets the wait message render before each slow load.
      await InvokeAsync(StateHasChanged);
      (_tmsTreeNodes, _tmsOrigFlatList) = await LoadCfgFile(PipeName, "tms.cfg", cfTreeNodes[0]);
    }
    catch (Exception e)
    {
      errString += e.Message;
    }

    try
    {
      _waitString = L.TmsConfig__LoadingEquipmentTree;
      await InvokeAsync(StateHasChanged);

      (_hwTreeNodes, _hwOrigFlatList) = await LoadCfgFile(PipeName, "hw.cfg", cfTreeNodes[1]);
    }
    catch (Exception e)
    {
      errString += e.Message;
    }

    _tmsTreeNodes ??= new List<CfTreeNode>();
    cfTreeNodes[0].Children = _tmsTreeNodes;

    _hwTreeNodes ??= new List<CfTreeNode>();
    cfTreeNodes[1].Children = _hwTreeNodes;
    _cfTreeNodes = cfTreeNodes;

    _isDirty = false;
    if (!string.IsNullOrEmpty(errString))
    {
      if (!Regex.IsMatch(errString, @"(Код|Code):\s2"))
      {
        PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
        Logger.LogError("{method name}: {error}", nameof(LoadAll), errString);
      }
    }
    _wait = false;
    await InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Applies each entry of the tag's schema section through _parsingActions. A leading '!' is
  /// stripped to find the section, and keys without a parser are ignored. Entries are applied in
  /// the order the section yields them, which matters for the default-value parsers.
  /// </summary>
  private static void GetTagData(IniManager schema, string tagName, TagData data)
  {
    var section = schema.GetPrivateSection(tagName.TrimStart('!'));
    foreach (var (key, value) in section)
    {
      if (_parsingActions.TryGetValue(key, out var parseAction))
      {
        parseAction(schema, tagName, data, value);
      }
    }
  }

  #region Парсинг файла конфигурации

  /// <summary>
  /// Maps schema entry keys to parsers. Unprefixed keys fill the Russian localisation and
  /// '1#'-prefixed keys fill the English one; for example, '3' sets the Russian prefix and '1#3'
  /// the English prefix.
  /// </summary>
  private static Dictionary<string, Action<IniManager, string, TagData, string>> _parsingActions = new()
  {
    { "1#O", ParseLocalizedName },
    { "U", ParseUsageType },
    { "N", ParseIsDeveloper },
    { "A", ParsePropertyTags },
    { "B", ParseDependencies },
    { "D", ParseUnLevel },
    { "E", ParseOneChildAllowed },
    { "F", ParseIsUnique },
    { "G", ParseRuDefaultValue },
    { "1#G", ParseEnDefaultValue },
    { "I", ParseSearchType },
    { "K", ParseBranch },
    { "M", ParseHint },
    { "Q", ParseTmType },
    { "2", ParsePropertyType },
    { "3", ParseRuPrefix },
    { "1#3", ParseEnPrefix },
    { "4", ParseRuPostfix },
    { "1#4", ParseEnPostfix },
    { "5", ParseIsKey },
    { "6", ParseIsDisplay },
    { "7", ParseLowLimit },
    { "8", ParseHighLimit },
    { "9", ParseRuChoices },
    { "1#9", ParseEnChoices }
  };

  private static void ParseLocalizedName(IniManager schema, string tagName, TagData tagData, string value)
  {
    // The Russian name comes from __Nodes__; this entry supplies the English one.
    tagData.DisplayName["en"] = value;
  }

  /// <summary>
  /// A usage entry marks the tag as a property. Enum.TryParse accepts names or numbers, so '2' and
  /// 'Optional' both give Optional, and unparsable text falls back to Always.
  /// </summary>
  private static void ParseUsageType(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.IsProperty = true;
    if (!Enum.TryParse<TagUsageType>(value, out var usageType))
      tagData.UsageType = TagUsageType.Always;
    else
      tagData.UsageType = usageType;
  }

  private static void ParseIsDeveloper(IniManager schema, string tagName, TagData tagData, string value)
  {
    // This parser and the other flag parsers treat only the exact text '1' as true; any other text
    // clears the flag.
    tagData.Developer = value.Equals("1");
  }

  private static void ParseHint(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.Hint = Utils.TmPresentationUtil.DecodeWin1251Base64String(value);
  }

  private static void ParsePropertyTags(IniManager schema, string tagName, TagData tagData, string value)
  {
    // Property tags are Separator-delimited and appended, so repeated entries accumulate.
    tagData.NodeData.PropTags.AddRange(
      value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList());
  }

  private static void ParseDependencies(IniManager schema, string tagName, TagData tagData, string value)
  {
    // Dependencies are Separator-delimited child tags. At the first entry starting with '!', that
    // section is parsed into this same TagData and the remaining entries are not read. Example:
    // 'A`!B`C' adds A, merges section B's data, and leaves C unread.
    foreach (var dependTag in value.Split(Separator, StringSplitOptions.RemoveEmptyEntries))
    {
      if (dependTag.StartsWith("!"))
      {
        GetTagData(schema, dependTag, tagData);
        return;
      }

      tagData.NodeData.Dependencies.Add(dependTag);
    }
  }

  private static void ParseUnLevel(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.NodeData.UnLevel = value.Equals("1");
  }

  private static void ParseOneChildAllowed(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.NodeData.OneChildAllowed = value.Equals("1");
  }

  private static void ParseIsUnique(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.NodeData.OneNodeOfTypeAllowed = value.Equals("1");
  }

  private static void ParseBranch(IniManager schema, string tagName, TagData tagData, string value)
  {
    tagData.NodeData.Branch = value;
  }

  private static void ParsePropertyType(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    // A non-numeric type entry keeps the previous type, which is 0 (None) by default.
    if (int.TryParse(value, out var i))
    {
      tagData.PropertyData.PropType = i;
    }
  }

  private static void ParseRuPrefix(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    // Indexing 'ru' and 'en' directly relies on TagData creating both localisation entries up
    // front.
    tagData.LocalizedPropertyData["ru"].Prefix = value;
  }

  private static void ParseEnPrefix(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.LocalizedPropertyData["en"].Prefix = value;
  }

  private static void ParseRuPostfix(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.LocalizedPropertyData["ru"].Postfix = value;
  }

  private static void ParseEnPostfix(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.LocalizedPropertyData["en"].Postfix = value;
  }

  private static void ParseIsKey(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.PropertyData.KeyProp = value.Equals("1");
  }

  private static void ParseIsDisplay(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.PropertyData.DispProp = value.Equals("1");
  }

  private static void ParseLowLimit(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    // Unparsable limits keep the previous value.
    if (int.TryParse(value, out var i)) tagData.PropertyData.LimLo = i;
  }

  private static void ParseHighLimit(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    if (int.TryParse(value, out var i)) tagData.PropertyData.LimHi = i;
  }

  private static void ParseRuChoices(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    // Choice lists replace any earlier list instead of appending to it.
    tagData.LocalizedPropertyData["ru"].Choices =
      value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
  }

  private static void ParseEnChoices(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    tagData.LocalizedPropertyData["en"].Choices =
      value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
  }

  private static void ParseRuDefaultValue(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    // Defaults are ignored for the free type only if that type entry was applied earlier in the
    // same section; otherwise the default is stored.
    if (tagData.PropertyData.PropType == (int)PropTypes.Free)
    {
      return;
    }
    tagData.LocalizedPropertyData["ru"].DefValue = value;
  }

  private static void ParseEnDefaultValue(IniManager schema, string tagName, TagData tagData,
    string value)
  {
    if (tagData.PropertyData.PropType == (int)PropTypes.Free)
    {
      return;
    }
    tagData.LocalizedPropertyData["en"].DefValue = value;
  }

  private static void ParseSearchType(IniManager schema, string tagName, TagData tagData, string value)
  {
    // Non-numeric entries leave the search type unchanged.
    if (!int.TryParse(value, out var searchType)) return;
    tagData.PropertyData.SearchType = searchType;
  }

  private static void ParseTmType(IniManager schema, string tagName, TagData tagData, string value)
  {
    if (!int.TryParse(value, out var tmType)) return;
    tagData.PropertyData.TmType = tmType;
  }

  #endregion

  /// <summary>
  /// Asks only while there are unsaved edits. Declining leaves the edits in memory unsaved; after a
  /// pipe switch, the following LoadAll replaces them.
  /// </summary>
  private async Task SaveIfDirtyWithQuestion()
  {
    if (_isDirty)
    {
      var model = new ConfirmDialogModel(L.Dialog__Confirm__SaveChanges, L.Button__Save);
      var result = await PopupService.ConfirmAsync(model);
      if (result)
      {
        await SaveAll();
      }
    }
  }

  /// <summary>
  /// Saves the TM tree and then the hardware tree, skipping either one when it is empty. A failure
  /// is thrown by that tree's saver and ends in one error toast; the hardware file is not written
  /// if the TM save failed. After a successful save, both trees are reloaded and the expanded and
  /// selected nodes are mapped onto the new objects. The user is then asked whether to start a
  /// backup, which requires ComputerInfo.
  /// </summary>
  private async Task SaveAll()
  {
    if (!ModifyAllowed)
      return;

    _wait = true;
    try
    {
      await SaveTmTree();
      await SaveHardwareTree();
      _isDirty = false;

      // Перечитываем деревья и восстанавливаем раскрытые и выбранные узлы
      await LoadAll();
      await RestoreExpandedState();
      RestoreSelected();
      _treeListRef?.Rebind();
    }
    catch
    {
      PopupService.ShowToastError(L.Dialog__Error_SaveFailed);
    }
    _wait = false;

    var model = new ConfirmDialogModel(L.TmsConfig__Dialog_SaveAndBackup, L.Button__Save);
    var result = await PopupService.ConfirmAsync(model);
    if (result)
    {
      if (OikConn.ComputerInfo is null)
      {
        PopupService.ShowToastError(L.Dialog__Error_SaveFailed);
      }
      else
      {
        OikConn.InitiateBackup("pcsrv", PipeName, false);
      }
    }
  }

  private async Task SaveTmTree()
  {
    // An unloaded or empty tree is not written, so a load that failed and left an empty list
    // cannot replace the file with nothing.
    if (_tmsTreeNodes is not { Count: > 0 })
      return;

    _waitString = L.TmsConfig__SavingTmTree;
    var (success, error) = await SaveCfgFile(_tmsTreeNodes, _tmsOrigFlatList, PipeName, "tms.cfg");
    // A failure becomes an exception so that SaveAll's catch handles both trees the same way.
    if (!success)
      throw new Exception(error);
  }

  private async Task SaveHardwareTree()
  {
    if (_hwTreeNodes is not { Count: > 0 })
      return;

    _waitString = L.TmsConfig__SavingHardware;
    var (success, error) = await SaveCfgFile(_hwTreeNodes, _hwOrigFlatList, PipeName, "hw.cfg");
    if (!success)
      throw new Exception(error);
  }

  /// <summary>
  /// Writes changed grid values back into the selected node. Each enabled, changed property is
  /// converted by PropToString, and null results are skipped. Multiline text is encoded with
  /// Separator, so 'a\nb' becomes '`a`b'. A value is stored and the node stamped only if
  /// CheckUniqueness passes. Rejected values are collected into one error toast, and in that case
  /// the grid's property list is not replaced. Every processed property is marked clean, and the
  /// dirty flag is set before any check.
  /// </summary>
  private void OnPropertiesChange(IEnumerable<IPropertyGridProperty> newProperties)
  {
    _isDirty = true;
    var properties = newProperties.ToList();

#pragma warning disable CS8602
    // The first selected node is the one whose properties the grid is showing.
    var editedNode = _selectedItems.First();
#pragma warning restore CS8602

    var errString = string.Empty;

    foreach (var prop in properties.Where(prop => prop is { Enabled: true, IsDirty: true }))
    {
      var (newValue, tag) = PropToString(prop);
      if (newValue is null)
        continue;

      if (prop is PropertyGridPropertyMultiline)
      {
        newValue = $"{Separator}{newValue.Replace('\n', Separator)}";
      }

      if (CheckUniqueness(editedNode, prop.Name, newValue))
      {
        // Если это же свойство в редактируемом элементе уже было, то перезаписываем его
        if (editedNode.CfProperties.ContainsKey(prop.Name))
        {
          editedNode.CfProperties[prop.Name] = newValue;
        }
        else
        {
          editedNode.CfProperties.Add(prop.Name, newValue);
        }
        SetChangePropertyTimestampAndSignature(editedNode);
      }
      else
      {
        errString += string.Format(L.TmsConfig__Error_PropertyValueNotUnique, prop.DisplayName, newValue);
      }
      prop.SetClean();
    }

    if (!string.IsNullOrEmpty(errString))
    {
      PopupService.ShowToastError(errString);
      return;
    }

    _properties = properties;
  }

  /// <summary>
  /// Records on the node the local time of the change, formatted with the invariant culture, under
  /// 'g:cht'. It also writes 'user@address' from ComputerInfo under 'g:chu'; without ComputerInfo,
  /// only the time is written.
  /// </summary>
  private void SetChangePropertyTimestampAndSignature(CfTreeNode node)
  {
    if (node.CfProperties.ContainsKey("g:cht"))
      node.CfProperties["g:cht"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
    else
      node.CfProperties.Add("g:cht", DateTime.Now.ToString(CultureInfo.InvariantCulture));

    if (OikConn.ComputerInfo is null)
      return;

    if (node.CfProperties.ContainsKey("g:chu"))
    {
      node.CfProperties["g:chu"] = OikConn.ComputerInfo.UserName + "@" + OikConn.ComputerInfo.UserAddr;
    }
    else
    {
      node.CfProperties.Add("g:chu", OikConn.ComputerInfo.UserName + "@" + OikConn.ComputerInfo.UserAddr);
    }
  }

  private static void OnStateInit(TreeListStateEventArgs<CfTreeNode> args)
  {
    // Each tree list starts with no rows expanded.
    args.TreeListState.ExpandedItems = new List<CfTreeNode>();
  }

  #region Методы свойств

  /// <summary>
  /// Copies the selected node's value of one property to every later sibling with the same tag; a
  /// null value removes the property from those siblings instead. With the increase option, the
  /// amount added is the distance in the sibling list, siblings of other tags included. Example:
  /// 'Pump9' at index 2 gives 'Pump10' at index 3 and 'Pump12' at index 5. Numbers add the same
  /// amounts and decimals keep F10. Text without trailing digits gets the amount appended, so 'A'
  /// becomes 'A1'.
  /// </summary>
  private void MultiplyProperty(IPropertyGridProperty property, CfTreeNode propertyNode, bool withIncrease)
  {
    var (value, tagData) = PropToString(property);
    if (tagData is null)
      return;

    if (value is not null && property is PropertyGridPropertyMultiline)
      value = $"{Separator}{value.Replace('\n', Separator)}";

    var siblings = propertyNode.Parent!.Children!;
    var nodeIndex = siblings.IndexOf(propertyNode);
    if (nodeIndex == -1)
      return;

    // Копируем значение во все следующие узлы того же типа
    var increment = 1;
    for (var i = nodeIndex + 1; i < siblings.Count; i++, increment++)
    {
      var sibling = siblings[i];
      if (!sibling.Name.Equals(propertyNode.Name))
        continue;

      if (value is null)
      {
        sibling.CfProperties.Remove(property.Name);
        continue;
      }

      var newValue = value;
      if (withIncrease)
      {
        switch ((PropTypes)tagData.PropertyData.PropType)
        {
          case PropTypes.String:
          case PropTypes.StringNoBlanks:
            var digitsCount = 0;
            for (var pos = value.Length - 1; pos >= 0 && char.IsNumber(value[pos]); pos--)
            {
              digitsCount++;
            }

            if (digitsCount > 0)
            {
              if (float.TryParse(value[^digitsCount..], out var suffixNumber))
              {
                newValue = value[..^digitsCount] + (suffixNumber + increment).ToString();
              }
            }
            else
            {
              newValue += increment.ToString();
            }
            break;

          case PropTypes.Number:
          case PropTypes.NumberWithLimits:
            if (int.TryParse(value, out var intValue))
            {
              newValue = (intValue + increment).ToString();
            }
            break;

          case PropTypes.DecimalNumber:
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatValue))
            {
              newValue = (floatValue + increment).ToString(Consts.Fformat, CultureInfo.InvariantCulture);
            }
            break;
        }
      }

      sibling.CfProperties[property.Name] = newValue;
      SetChangePropertyTimestampAndSignature(sibling);
      _isDirty = true;
    }

    // Удаляем значения, нарушающие уникальность
    for (var i = nodeIndex + 1; i < siblings.Count; i++)
    {
      // The second pass checks uniqueness only after all copies exist. When a key scope applies, a
      // key value copied without increase collides with the original and is removed from every
      // copy.
      var sibling = siblings[i];
      if (sibling.Name.Equals(propertyNode.Name) &&
          sibling.CfProperties.TryGetValue(property.Name, out var siblingValue) &&
          !CheckUniqueness(sibling, property.Name, siblingValue))
      {
        sibling.CfProperties.Remove(property.Name);
      }
    }
  }

  /// <summary>
  /// Sorts the selected node's same-tag siblings by one property and moves them, in that order, to
  /// the front of the parent's list; other siblings follow in their old order. Example: [A(2), B,
  /// A(1)] sorted by a number property becomes [A(1), A(2), B].
  /// </summary>
  private async Task SortByProperty(IPropertyGridProperty property, CfTreeNode propertyNode)
  {
    var (_, tagData) = PropToString(property);
    if (tagData is null)
      return;

    var siblings = propertyNode.Parent!.Children!;
    var sameTypeNodes = siblings.FindAll(n => n.Name.Equals(propertyNode.Name));
    if (sameTypeNodes.Any())
    {
      sameTypeNodes.Sort((x, y) => CompareNodesByProp(x, y, property.Name, tagData));
    }

    foreach (var node in sameTypeNodes)
    {
      siblings.Remove(node);
    }
    siblings.InsertRange(0, sameTypeNodes);

    _isDirty = true;
    await InvokeAsync(StateHasChanged);
  }

  #endregion

  #region Методы дерева

  /// <summary>
  /// Expands the node's ancestors and up to Consts.MaxExpand entries of its subtree; the previously
  /// expanded set is replaced.
  /// </summary>
  private async Task ExpandBranch(CfTreeNode? rootNode)
  {
    if (rootNode == null) return;

    var nodesList = GetNodesSubtree(rootNode).Take(Consts.MaxExpand).ToList();
    await UpdateExpandedState(nodesList);
    await InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// Swaps the node with its previous or next sibling, whatever that sibling's tag. At either end
  /// of the list nothing changes and nothing is marked dirty.
  /// </summary>
  private void MoveNode(CfTreeNode? node, MoveDirection direction)
  {
    if (node?.Parent?.Children == null)
      return;

    var currentIndex = node.Parent.Children.IndexOf(node);
    var siblingsCount = node.Parent.Children.Count;

    if (currentIndex == -1) return;

    switch (direction)
    {
      case MoveDirection.Down when currentIndex < siblingsCount - 1:
        node.Parent.Children.RemoveAt(currentIndex);
        node.Parent.Children.Insert(currentIndex + 1, node);
        _isDirty = true;
        break;
      case MoveDirection.Up when currentIndex > 0:
        node.Parent.Children.RemoveAt(currentIndex);
        node.Parent.Children.Insert(currentIndex - 1, node);
        _isDirty = true;
        break;
    }
  }

  /// <summary>
  /// After confirmation, removes the node, or with SelectedAndFollowing the node and every later
  /// sibling of any tag; for example, index 2 among 5 siblings removes 3 nodes. The parent is then
  /// selected and its properties are shown.
  /// </summary>
  private async Task DeleteNodes(CfTreeNode? node, DeleteOptions options)
  {
    if (node is null)
      return;

    var (typeString, nameString, _) = GetNodeInfo(node);

    var action = options == DeleteOptions.SelectedAndFollowing
      ? string.Format(L.Dialog__ConfirmDeleteComponentAndFollowing, $"{typeString} {nameString}")
      : string.Format(L.Dialog__ConfirmDeleteComponent, $"{typeString} {nameString}");

    var model = new ConfirmDialogModel(action, L.Button__Delete);
    var result = await PopupService.ConfirmAsync(model);
    if (!result) return;

    if (options == DeleteOptions.SelectedAndFollowing)
    {
      var childIndex = node.Parent!.Children!.IndexOf(node);
      if (childIndex != -1)
      {
        node.Parent.Children.RemoveRange(childIndex, node.Parent.Children!.Count - childIndex);
      }
    }
    else
    {
      node.Parent!.Children!.Remove(node);
    }

    _selectedItems = new List<CfTreeNode> { node.Parent };
    _isDirty = true;
    if (node.Parent != null)
    {
      GetSelectedNodeProps(node.Parent);
    }
    StateHasChanged();
  }

  /// <summary>
  /// Puts on the clipboard indented JSON of the flat list that ToFlatList builds for the node,
  /// leaving out null fields, and reports the copy by the node's label.
  /// </summary>
  private async Task CopyNode(CfTreeNode? node)
  {
    if (node is null) return;

    var nodeCopy = node.ToFlatList(Separator);

    if (nodeCopy is null) return;

    var copiedText = JsonConvert.SerializeObject(nodeCopy, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    await ClipboardService.WriteTextAsync(copiedText);

    var (typeString, nameString, _) = GetNodeInfo(node);

    PopupService.ShowToast(string.Format(L.TmsConfig__Message_ComponentCopied, $"{typeString} {nameString}"));
  }

  /// <summary>
  /// Rebuilds nodes from clipboard JSON with FromFlatList and attaches the first one to the clicked
  /// node. If the clicked node's tag does not list that tag as a dependency, the node is attached
  /// to the clicked node's parent instead; no higher level is tried. Example: an X node pasted onto
  /// another X goes under their shared parent if that tag accepts X. Pasted nodes lose their
  /// non-unique properties, are selected and are expanded. Unparsable clipboard text and any other
  /// failure are silently ignored.
  /// </summary>
  private async Task PasteNode(CfTreeNode? node)
  {
    var copiedText = await ClipboardService.ReadTextAsync();
    var newText = copiedText.Trim();

    if (node is null || string.IsNullOrEmpty(newText)) return;

    try
    {
      // Получаем узел или целое поддерево
      var pasteList = JsonConvert.DeserializeObject<List<CfTreeNode>>(newText)?.FromFlatList(Separator);
      if (pasteList is null) return;

      // Из целого поддерева получаем только одну (корневую) ноду
      var pastedNode = pasteList.First();

      var pasteRoot = node;
      // Two attempts: first the clicked node, then its parent.
      for (var i = 0; i < 2; i++)
      {
        if (_tagsDict.TryGetValue(pasteRoot.Name, out var rootData) && rootData.NodeData.Dependencies.Contains(pastedNode.Name) && _tagsDict.TryGetValue(pastedNode.Name, out var addedNodeTagData))
        {
          // Проверка на ограничения
          if (addedNodeTagData.NodeData.OneNodeOfTypeAllowed)
          {
            // The one-of-type check looks at the children of the node the paste attaches to.
            if (pasteRoot.Children?.Find(n => n.Name.Equals(pastedNode.Name)) is not null)
              break;
          }

          // Фактическое добавление новой ноды
          pasteRoot.Children ??= new List<CfTreeNode>();
          pastedNode.Parent = pasteRoot;
          pasteRoot.Children.Add(pastedNode);
          _isDirty = true;

          // Удаление из вставленной ноды неуникальных свойств
          CascadingRemoveNotUniqueProps(pastedNode);

          _selectedItems = new List<CfTreeNode> { pastedNode };

          var nodesList = GetNodesSubtree(pastedNode).Take(Consts.MaxExpand).ToList();
          await UpdateExpandedState(nodesList);
          await InvokeAsync(StateHasChanged);

          break;
        }

        // Поднимаемся на следующий уровень выше, если добавление не удалось
        pasteRoot = pasteRoot.Parent;

        // Если поднялись в корень, то выходим
        if (pasteRoot is null) break;
      }
    }
    catch
    {
      // ignored
    }
  }

  /// <summary>
  /// Appends new nodes of the tag, each with an empty property dictionary, to the node's children.
  /// Tags allowed once are added singly without a prompt. Otherwise the user enters a count, and
  /// cancelling or entering non-numeric or non-positive input adds nothing. The last node added is
  /// selected and its properties are shown.
  /// </summary>
  private async Task AddNode(CfTreeNode rootNode, string newNodeTag)
  {
    if (!_tagsDict.TryGetValue(newNodeTag, out var newNodeTagData) || rootNode is null) return;

    // Если можно добавлять только 1 элемент этого типа, то запрашивать количество не нужно
    var numberToAdd = 1;
    if (!newNodeTagData.NodeData.OneNodeOfTypeAllowed)
    {
      var askAmount = new PromptDialogModel(L.TmsConfig__Dialog_AddedComponentsNumber, L.Button__Ok, "1", Models.PromptDialogModel.PromptType.Number);
      var (amountResult, amountString) = await PopupService.PromptAsync(askAmount);
      if (!amountResult || !int.TryParse(amountString, out numberToAdd))
        return;
    }

    if (numberToAdd <= 0) return;

    rootNode.Children ??= new List<CfTreeNode>();
    CfTreeNode? newNode = null;
    for (var i = 0; i < numberToAdd; i++)
    {
      newNode = new CfTreeNode(newNodeTag, rootNode) { CfProperties = new Dictionary<string, string>() };
      rootNode.Children.Add(newNode);
      _isDirty = true;
    }

    _selectedItems = new List<CfTreeNode> { newNode! };
    GetSelectedNodeProps(newNode!);
    StateHasChanged();
  }

  private void RestrictNode(CfTreeNode? node)
  {
    if (node is null) return;

    // Marks the node disabled and unsaved; the tree menu then offers Allow for it.
    node.Disabled = true;
    _isDirty = true;
    StateHasChanged();
  }

  private void AllowNode(CfTreeNode? node)
  {
    if (node is null) return;

    node.Disabled = false;
    _isDirty = true;
    StateHasChanged();
  }

  /// <summary>
  /// Runs after LoadAll has replaced every node object. The expanded items still refer to the old
  /// objects, so each one is looked up in the new forest with FindEqualNodeInTree, and those not
  /// found are dropped.
  /// </summary>
  private async Task RestoreExpandedState()
  {
    if (_treeListRef is null)
      return;

    var expandedItems = _treeListRef.GetState().ExpandedItems;
    var restoredItems = new List<CfTreeNode>();
    foreach (var item in expandedItems)
    {
      var restoredNode = _cfTreeNodes.FindEqualNodeInTree(item, Separator);
      if (restoredNode is not null)
      {
        restoredItems.Add(restoredNode);
      }
    }

    await UpdateExpandedState(restoredItems);
  }

  /// <summary>
  /// Maps the selection onto the reloaded forest in the same way. If nothing is found, the grid
  /// keeps whatever properties it was showing.
  /// </summary>
  private void RestoreSelected()
  {
    var restoredItems = new List<CfTreeNode>();
    foreach (var item in _selectedItems)
    {
      var restoredNode = _cfTreeNodes.FindEqualNodeInTree(item, Separator);
      if (restoredNode is not null)
      {
        restoredItems.Add(restoredNode);
      }
    }

    _selectedItems = restoredItems;
    if (_selectedItems.Any())
      GetSelectedNodeProps(_selectedItems.First());
  }

  /// <summary>
  /// Toggles a row's expansion on click, ignoring rows whose Children is null. The current expanded
  /// set is copied into a HashSet, the node is added or removed, and the state is written back.
  /// </summary>
  private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
  {
    if (_treeListRef is null || args.Item is not CfTreeNode { Children: not null } node)
      return;

    var state = _treeListRef.GetState();
    var expandedItems = new HashSet<CfTreeNode>(state.ExpandedItems);
    if (expandedItems.TryGetValue(node, out var expandedNode))
    {
      expandedItems.Remove(expandedNode);
    }
    else
    {
      expandedItems.Add(node);
    }

    state.ExpandedItems = expandedItems;
    await _treeListRef.SetStateAsync(state);
    args.ShouldRender = true;
  }

  /// <summary>
  /// Replaces the whole expanded set, so nodes not in the list collapse.
  /// </summary>
  private async Task UpdateExpandedState(List<CfTreeNode> items)
  {
    if (_treeListRef is null)
      return;

    var state = _treeListRef.GetState();
    state.ExpandedItems = items;
    await _treeListRef.SetStateAsync(state);
  }

  #endregion

  /// <summary>
  /// Base tree menu entry. Plain instances act as headers with Children (the Add and Edit submenus
  /// and branch groups), and subclasses carry the target node and action data.
  /// </summary>
  private class TreeContextMenuItem
  {
    public List<TreeContextMenuItem>? Children { get; init; }

    public virtual string Text { get; init; } = string.Empty;

    public CfTreeNode? Node { get; init; }
  }

  private class AddMenuItem : TreeContextMenuItem
  {
    /// <summary>
    /// Schema tag of the node to create.
    /// </summary>
    public string Tag { get; init; } = string.Empty;
  }

  private enum DeleteOptions
  {
    Selected,
    SelectedAndFollowing
  }

  private class DeleteMenuItem : TreeContextMenuItem
  {
    public DeleteOptions DeleteOptions { get; init; }
  }

  private enum MoveDirection
  {
    Up,
    Down
  }
  private class MoveMenuItem : TreeContextMenuItem
  {
    /// <summary>
    /// Text is set per instance so that one class serves both directions.
    /// </summary>
    public override string Text { get; init; } = string.Empty;

    public MoveDirection Direction { get; init; }
  }

  private class ExpandBranchMenuItem : TreeContextMenuItem
  {
    public override string Text { get; init; } = L.TmsConfig__ContextMenu_ExpandBranch;
  }

  private class CopyMenuItem : TreeContextMenuItem
  {
    public override string Text { get; init; } = L.TmsConfig__ContextMenu_Copy;
  }

  private class PasteMenuItem : TreeContextMenuItem
  {
    public override string Text { get; init; } = L.TmsConfig__ContextMenu_Paste;
  }

  private class RestrictMenuItem : TreeContextMenuItem
  {
    public override string Text => L.ContextMenu__Restrict;
  }

  private class AllowMenuItem : TreeContextMenuItem
  {
    public override string Text => L.ContextMenu__Allow;
  }

  /// <summary>
  /// Property menu entry. The subclass type selects the action, and Property is the grid row the
  /// menu was opened on.
  /// </summary>
  private class PropMenuItem
  {
    public virtual string Text => string.Empty;

    public IPropertyGridProperty? Property { get; init; }
  }

  private class Multiply : PropMenuItem
  {
    public override string Text => L.TmsConfig__ContextMenu_Multiply;
  }

  private class MultiplyWithIncrease : PropMenuItem
  {
    public override string Text => L.TmsConfig__ContextMenu_MultiplyWithIncrement;
  }

  private class SortBy : PropMenuItem
  {
    public override string Text => L.TmsConfig__ContextMenu_SortBy;
  }

  /// <summary>
  /// Tag names, property names and codes that connect search, address lookup and selector
  /// generators to schema and tree content.
  /// </summary>
  private static class Consts
  {
    public const string Search = "search";
    /// <summary>
    /// Format for decimal values: fixed point with ten fractional digits.
    /// </summary>
    public const string Fformat = "F10";

    /// <summary>
    /// Telemetry type codes used by the '#TC' (status), '#TT' (analog) and '#TI'/'#PU' (accum)
    /// searches and compared with schema TmType values.
    /// </summary>
    public const int TmTypeStatus = 1;
    public const int TmTypeAnalog = 2;
    public const int TmTypeAccum = 3;

    /// <summary>
    /// Values of a property tag's search-type entry, read by CheckPropForTmAddress.
    /// </summary>
    public const int SearchTypeChRtuPoint = 1;
    public const int SearchTypeCh = 2;
    public const int SearchTypeRtu = 3;
    public const int SearchTypePoint = 4;
    public const int SearchTypeTmType = 7;

    public const string Channel = "CHANNEL";
    public const string ChannelNum = "ChannelNum";
    public const string Rtu = "RTU";
    public const string RtuNum = "RTUNum";

    public const string Statuses = "STATUSES";
    public const string Analogs = "ANALOGS";
    public const string Accums = "ACCUMS";

    public const string Status = "STATUS";
    public const string StatusPoint = "StatusPoint";
    public const string StatusName = "StatusName";

    public const string Analog = "ANALOG";
    public const string AnalogPoint = "AnalogPoint";
    public const string AnalogName = "AnalogName";

    public const string Accum = "ACCUM";
    public const string AccumPoint = "AccumPoint";
    public const string AccumName = "AccumName";

    public const string TZones = "<tzones>";
    public const string Files = "<files>";

    /// <summary>
    /// Cap on the nodes expanded at once by ExpandBranch and PasteNode.
    /// </summary>
    public const int MaxExpand = 512;
  }

  /// <summary>
  /// Values are cast from the schema's numeric type entry, so a number not listed here matches no
  /// case in the switches that use this enum.
  /// </summary>
  private enum PropTypes
  {
    None = 0,
    String = 1,
    ChoiceDistinct = 2,
    Number = 3,
    Computer = 4,
    StringNoBlanks = 5,
    ChoiceCustom = 6,
    File = 7,
    Directory = 8,
    NumberWithLimits = 9,
    DecimalNumber = 10,
    Free = 11,
    Fixed = 12
  }

  /// <summary>
  /// Parsed by name or number; only tags with Always and Optional are kept by OnInitializedAsync.
  /// </summary>
  private enum TagUsageType
  {
    None,
    Always,
    Optional,
    Version2Only
  }

  /// <summary>
  /// Node part of a schema tag: allowed child tags, property list, placement rules and menu
  /// grouping.
  /// </summary>
  private class NodeData
  {
    public string ImageDataUri { get; set; } = string.Empty;

    /// <summary>
    /// Marks an ancestor that bounds the key-uniqueness checks in CheckUniqueness.
    /// </summary>
    public bool UnLevel { get; set; }
    public List<string> Dependencies { get; set; } = new();
    public List<string> PropTags { get; set; } = new();
    public bool OneChildAllowed { get; set; }
    public string Branch { get; set; } = string.Empty;
    public bool OneNodeOfTypeAllowed { get; set; }

    // Иконка в дереве
    public int PicIdx { get; set; }
  }

  /// <summary>
  /// Property part of a schema tag: type, key and display flags, numeric limits, and address roles
  /// used by search.
  /// </summary>
  private class PropertyData
  {
    public int PropType { get; set; }
    /// <summary>
    /// Key properties are checked for uniqueness, and key properties like display properties appear
    /// in node labels.
    /// </summary>
    public bool KeyProp { get; set; }
    public bool DispProp { get; set; }
    public int LimLo { get; set; }
    public int LimHi { get; set; }

    public int SearchType { get; set; }
    public int TmType { get; set; }
  }

  /// <summary>
  /// Per-language choices, default value and label affixes.
  /// </summary>
  private class LocalizedPropertyData
  {
    public List<string> Choices { get; set; } = new();
    public string DefValue { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string Postfix { get; set; } = "";
  }

  /// <summary>
  /// One schema tag. The same class describes nodes and properties, and which parts are filled
  /// depends on the entries in the tag's section.
  /// </summary>
  private class TagData
  {
    public bool Developer { get; set; }
    /// <summary>
    /// Defaults to Always, so tags without a usage entry are kept.
    /// </summary>
    public TagUsageType UsageType { get; set; } = TagUsageType.Always;
    public bool IsProperty { get; set; }

    /// <summary>
    /// Display names keyed by language code: 'ru' from __Nodes__ and 'en' from the '1#O' entry.
    /// </summary>
    public Dictionary<string, string> DisplayName { get; set; } = new();

    // Секция для строки
    public NodeData NodeData { get; set; } = new();

    // Секция для свойств
    public PropertyData PropertyData { get; set; } = new();
    public string Hint { get; set; } = string.Empty;

    // Секция локализации для свойств
    public Dictionary<string, LocalizedPropertyData> LocalizedPropertyData { get; set; } = new()
    {
      { "ru", new LocalizedPropertyData() },
      { "en", new LocalizedPropertyData() }
    };
  }
}
