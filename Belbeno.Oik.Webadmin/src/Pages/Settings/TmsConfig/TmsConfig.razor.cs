/*
 * Runs a Blazor page that edits two configuration trees of a TM server pipe, tms.cfg and hw.cfg,
 * in a tree list with a property grid beside it. OnInitializedAsync downloads the tms_hlp.ini
 * schema and turns each listed tag into a TagData through the _parsingActions table. The resulting
 * _tagsDict decides which children a node may get, which properties it shows and how each is
 * edited, converted to text, checked for uniqueness and shown in labels and search results. When
 * PipeName changes, OnParametersSetAsync offers to save and calls UnGrabConfig for the previous
 * pipe. It then has LoadAll hang both trees under two synthetic roots and calls GrabConfig for the
 * new pipe. Menu and grid handlers change CfTreeNode objects in place and set _isDirty; SaveAll
 * writes both trees, reloads them and re-finds the expanded and selected nodes among the new
 * objects.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Pages.Settings.TmsConfig;

public partial class TmsConfig : OikPage
{
    /// <summary>
    /// Represents a context menu item for a tree structure.
    /// </summary>
    private class TreeContextMenuItem
    {
        /// <summary>
        /// List of submenu items representing child nodes in the context menu.
        /// </summary>
        public List<TreeContextMenuItem>? Children { get; init; }

        /// <summary>
        /// Gets the node associated with this context menu item.
        /// </summary>
        public CfTreeNode? Node { get; init; }

        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public virtual string Text { get; init; } = string.Empty;
    }

    /// <summary>
    /// Represents a context menu item for an 'Add' action in a tree structure.
    /// </summary>
    private class AddMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Gets the identifier associated with the 'Add' action.
        /// </summary>
        public string Tag { get; init; } = string.Empty;
    }

    /// <summary>
    /// Represents a context menu item for delete action in a tree structure.
    /// </summary>
    private class DeleteMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Specifies how the node is deleted when the 'Delete' action is triggered
        /// from the context menu.
        /// </summary>
        public DeleteOptions DeleteOptions { get; init; }
    }

    /// <summary>
    /// Represents a menu item in a context menu for moving nodes within a tree structure.
    /// </summary>
    private class MoveMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Gets the direction in which the node should be moved.
        /// </summary>
        public MoveDirection Direction { get; init; }

        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public override string Text { get; init; } = string.Empty;
    }

    /// <summary>
    /// Represents a menu item for expanding a branch in a tree structure.
    /// </summary>
    private class ExpandBranchMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Gets the display text for the "Expand Branch" menu item.
        /// </summary>
        public override string Text { get; init; } = L.TmsConfig__ContextMenu_ExpandBranch;
    }

    /// <summary>
    /// Represents a context menu item for copying a tree node (branch).
    /// </summary>
    private class CopyMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Gets the display text for the "Copy" menu item.
        /// </summary>
        public override string Text { get; init; } = L.TmsConfig__ContextMenu_Copy;
    }

    /// <summary>
    /// Represents a context menu item that allows pasting a previously copied node
    /// within the tree structure of the configuration.
    /// </summary>
    private class PasteMenuItem: TreeContextMenuItem
    {
        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public override string Text { get; init; } = L.TmsConfig__ContextMenu_Paste;
    }

    /// <summary>
    /// Represents a context menu item for restricting the security access of a configuration tree node.
    /// </summary>
    private class RestrictMenuItem : TreeContextMenuItem
    {
        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public override string Text => L.ContextMenu__Restrict;
    }

    /// <summary>
    /// Represents a context menu item for allowing the security access of a configuration tree node.
    /// </summary>
    private class AllowMenuItem : TreeContextMenuItem
    {
        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public override string Text => L.ContextMenu__Allow;
    }

    /// <summary>
    /// Represents a menu item in the properties context menu, allowing certain property
    /// value operations to be applied and tracked in a tree-based structure.
    /// </summary>
    private class PropMenuItem
    {
        /// <summary>
        /// Gets the display text associated with the property menu item.
        /// </summary>
        public virtual string Text { get; } = string.Empty;

        /// <summary>
        /// Gets the property associated with the menu item.
        /// </summary>
        public IPropertyGridProperty? Property { get; init; }
    }

    /// <summary>
    /// Represents a menu item in the property grid that applies the same value to multiple properties
    /// in a selected node and child nodes.
    /// </summary>
    private class Multiply : PropMenuItem
    {
        /// <summary>
        /// Gets the display text of the context menu item.
        /// </summary>
        public override string Text => L.TmsConfig__ContextMenu_Multiply;
    }

    /// <summary>
    /// Represents a menu item in the property grid that applies the same value with an increment
    /// to selected properties in the current node and its child nodes in the configuration tree.
    /// </summary>
    private class MultiplyWithIncrease : PropMenuItem
    {
        /// <summary>
        /// Gets the display text for the context menu item representing a "Multiply with Increase" action.
        /// </summary>
        public override string Text => L.TmsConfig__ContextMenu_MultiplyWithIncrement;
    }

    /// <summary>
    /// Represents a menu item in the properties grid context menu that allows sorting
    /// of nodes in a tree structure based on a specific property value.
    /// </summary>
    private class SortBy : PropMenuItem
    {
        /// <summary>
        /// Gets the text displayed for the "Sort By" menu option.
        /// </summary>
        public override string Text => L.TmsConfig__ContextMenu_SortBy;
    }

    /// <summary>
    /// Represents constants and configuration values used in the application's TMS settings.
    /// </summary>
    private static class Consts
    {
        /// <summary>
        /// Search command searching nodes of specific NOT EMPTY property type (tag name)
        /// </summary>
        public const string Search = "search";

        /// <summary>
        /// Fixed-point format with ten decimals, used by PropToString for decimal properties and by
        /// MultiplyProperty for incremented decimals, so 2.5 is stored as "2.5000000000".
        /// </summary>
        public const string Fformat = "F10";

        /// <summary>
        /// TM type codes compared with PropertyData.TmType and with the type taken from a search
        /// prefix: 1 for statuses, 2 for analogs, 3 for accumulators.
        /// CheckNodeChildrenForTypeAndPoint switches on these same values.
        /// </summary>
        public const int TmTypeStatus = 1;
        public const int TmTypeAnalog = 2;
        public const int TmTypeAccum = 3;

        /// <summary>
        /// SearchType values read from schema key "I". CheckPropForTmAddress reads value 1 as a
        /// full "ch:rtu:point" string, values 2, 3 and 4 as a single component, and value 7 as a
        /// type number in the first space-separated word.
        /// </summary>
        public const int SearchTypeChRtuPoint = 1;
        public const int SearchTypeCh = 2;
        public const int SearchTypeRtu = 3;
        public const int SearchTypePoint = 4;
        public const int SearchTypeTmType = 7;


        /// <summary>
        /// Tag names and property keys FindNodeInStructByTmAddress uses to walk the tms tree:
        /// top-level CHANNEL nodes matched on ChannelNum, then RTU children matched on RTUNum.
        /// </summary>
        public const string Channel = "CHANNEL";
        public const string ChannelNum = "ChannelNum";
        public const string Rtu = "RTU";
        public const string RtuNum = "RTUNum";

        /// <summary>
        /// Group tag, point tag, point-number key and point-name key for each TM type. The *Name
        /// value of a found point becomes the name appended to labels and search results.
        /// </summary>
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

        /// <summary>
        /// Special choice prefixes handled by GetSelectorProperty: TZones is replaced by the server
        /// time zone list, and Files must be followed by a directory path whose file names become
        /// the options.
        /// </summary>
        public const string TZones = "<tzones>";
        public const string Files = "<files>";

        /// <summary>
        /// Cap on how many nodes ExpandBranch and PasteNode put into the expanded state. Items are
        /// taken from the front of the GetNodesSubtree list, so ancestors are kept before deeper
        /// descendants.
        /// </summary>
        public const int MaxExpand = 512;
    }

    /// <summary>
    /// Represents optional node's data with multiple properties allowed
    /// </summary>
    private class NodeData
    {
        /// <summary>
        /// Gets or sets the index of the image to be associated with the node
        /// </summary>
        public int PicIdx { get; set; } = 0;

        /// <summary>
        /// Gets or sets the URI of the data containing the image to be displayed on the node in the OIK Configurator tree.
        /// The string is in Base64 format
        /// </summary>
        public string ImageDataUri { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the branch associated with a secondary node.
        /// The value is a node Name (Tag). Determines the group of nodes
        /// by deeper tree structure levels when necessary
        /// </summary>
        public string Branch { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the dependency nodes associated with this node. The value is a list of tags
        /// </summary>
        public List<string> Dependencies { get; set; } = [];

        /// <summary>
        /// Gets or sets the additional properties of the node as a list of tags
        /// </summary>
        public List<string> PropTags { get; set; } = [];

        /// <summary>
        /// Gets or sets a value indicating whether the node allows multiple instances at the same tree level.
        /// When false, either multiple instances of node are allowed
        /// </summary>
        public bool UnLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only one child node of a specific type is allowed.
        /// When false, one or more child nodes are allowed
        /// </summary>
        public bool OneChildAllowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only one instance of property value of specific type is allowed.
        /// When false, multiple instance of properties with the same values are allowed
        /// (for example when true, multiple channels with the same IP address with different ports
        /// are NOT allowed)
        /// </summary>
        public bool OneNodeOfTypeAllowed { get; set; }
    }

    /// <summary>
    /// Represents properties of tree node
    /// </summary>
    private class PropertyData
    {
        /// <summary>
        /// Gets or sets the data type of the property
        /// </summary>
        public int PropType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property should be taken
        /// into account when checking the uniqueness.
        /// When false, values of the specific tag should not be checked for uniqueness 
        /// (for example when true, multiple components with the same IP address and
        /// the same port are NOT allowed)
        /// </summary>
        public bool KeyProp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether, when true, the value of specific property should
        /// be displayed on the tree node
        /// </summary>
        public bool DispProp { get; set; }

        /// <summary>
        /// Gets or sets the lower limit for the property value
        /// </summary>
        public int LimLo { get; set; }

        /// <summary>
        /// Gets or sets the upper limit for the property value
        /// </summary>
        public int LimHi { get; set; }

        /// <summary>
        /// Gets or sets the search type for the property, used to determine how the property
        /// value should be interpreted and compared during search operations
        /// </summary>
        public int SearchType { get; set; }

        /// <summary>
        /// Gets or sets the type identifier for the property, used to categorize and
        /// differentiate between different kinds of properties in a schema
        /// </summary>
        public int TmType { get; set; }
    }

    /// <summary>
    /// Represents localized properties tree node
    /// </summary>
    private class LocalizedPropertyData
    {
        /// <summary>
        /// Gets or sets the list of choices available for the node properties
        /// </summary>
        public List<string> Choices { get; set; } = [];

        /// <summary>
        /// Gets or sets the default value for a node property
        /// </summary>
        public string DefValue { get; set; } = "";

        /// <summary>
        /// Gets or sets the prefix for the node property
        /// </summary>
        public string Prefix { get; set; } = "";

        /// <summary>
        /// Gets or sets the postfix for the node property
        /// </summary>
        public string Postfix { get; set; } = "";
    }

    /// <summary>
    /// Represents the data associated with a specific tag in the configuration tree.
    /// </summary>
    private class TagData
    {
        /// <summary>
        /// Gets or sets the usage type of the node 
        /// </summary>
        public TagUsageType UsageType { get; set; } = TagUsageType.Always;

        /// <summary>
        /// Gets or sets a value indicating whether the node is a developer node
        /// (not for use at end user level)
        /// </summary>
        public bool Developer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the node is a property node
        /// </summary>
        public bool IsProperty { get; set; }

        /// <summary>
        /// Gets or sets the display names of node for supported languages
        /// </summary>
        public Dictionary<string, string> DisplayName { get; set; } = [];

        /// <summary>
        /// Gets or sets the node configuration data
        /// </summary>
        public NodeData NodeData { get; set; } = new();

        /// <summary>
        /// Gets or sets the node properties 
        /// </summary>
        public PropertyData PropertyData { get; set; } = new();

        /// <summary>
        /// Gets or sets the hint for the node
        /// </summary>
        public string Hint { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the localized properties for different languages
        /// </summary>
        public Dictionary<string, LocalizedPropertyData> LocalizedPropertyData { get; set; } = new()
        {
            { "ru", new LocalizedPropertyData() },
            { "en", new LocalizedPropertyData() }
        };
    }

    /// <summary>
    /// Maps schema section keys to the parsers that fill a TagData; GetTagData ignores any key not
    /// listed here. Keys with the "1#" prefix carry English variants, while the bare "G", "3", "4"
    /// and "9" fill the Russian entries. Parsers run in the order the section yields its keys. The
    /// default-value parsers test PropType, so that test sees the "2" value only if "2" came first.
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
        { "1#" + "G", ParseEnDefaultValue },
        { "I", ParseSearchType },
        { "K", ParseBranch },
        { "M", ParseHint },
        { "Q", ParseTmType },

        { "2", ParsePropertyType },
        { "3", ParseRuPrefix },
        { "1#" + "3", ParseEnPrefix },
        { "4", ParseRuPostfix },
        { "1#" + "4", ParseEnPostfix },
        { "5", ParseIsKey },
        { "6", ParseIsDisplay },
        { "7", ParseLowLimit },
        { "8", ParseHighLimit },
        { "9", ParseRuChoices },
        { "1#" + "9", ParseEnChoices }
    };

    /// <summary>
    /// Services supplied by the Blazor injector; they are set before the lifecycle methods below
    /// run.
    /// </summary>
    [Inject] public ClipboardService ClipboardService { get; set; } = null!;
    [Inject] public IUserContext UserContext { get; set; } = null!;
    [Inject] public ILogger<TmsConfig> Logger { get; set; } = null!;
    [Inject] public IJsInterop JsInterop { get; set; } = null!;

    /// <summary>
    /// Rebuilt by PrepareMenuItems each time a row's menu button is clicked, then shown by
    /// _treeContextMenuRef.
    /// </summary>
    private List<TreeContextMenuItem> _menuItems = [];

    /// <summary>
    /// Rebuilt by OnPropertyMenuClick for the clicked grid property, then shown by
    /// _propsContextMenuRef.
    /// </summary>
    private List<PropMenuItem> _propsMenuItems = [];

    /// <summary>
    /// _lastPipeName starts empty, so the first parameter set with any other PipeName counts as a
    /// change and loads the trees. A later set with the same name returns early from
    /// OnParametersSetAsync.
    /// </summary>
    [Parameter, AllowNull] public string PipeName { get; set; } = "TMS";
    private string _lastPipeName = string.Empty;

    /// <summary>
    /// Holds the two synthetic roots built by LoadAll, TM_SERVER and TELEMETRY, whose Children are
    /// _tmsTreeNodes and _hwTreeNodes. Text search, RestoreExpandedState and RestoreSelected walk
    /// this list.
    /// </summary>
    private List<CfTreeNode> _cfTreeNodes = [];

    /// <summary>
    /// Backtick separator. It splits list values from the schema (keys A, B and 9), stands for line
    /// breaks in stored multiline values, and is passed to the flat-list conversion used by copy,
    /// paste and node matching.
    /// </summary>
    private static readonly char Separator = '`';
    private string _waitString = string.Empty;

    /// <summary>
    /// Only the first element is used by the handlers; it is the node whose properties fill the
    /// grid.
    /// </summary>
    private IEnumerable<CfTreeNode> _selectedItems = [];
    private List<CfTreeNode> _expandedItems = [];

    /// <summary>
    /// Keyed by tag name and holding both node tags and property tags, filled once in
    /// OnInitializedAsync. While it is empty every lookup fails, so menus and grid stay empty.
    /// </summary>
    private Dictionary<string, TagData> _tagsDict = new();
    private Dictionary<string, List<string>> _filesChoices = new();
    private string _searchText = string.Empty;

    private TelerikContextMenu<TreeContextMenuItem> _treeContextMenuRef = null!;
    private TelerikContextMenu<PropMenuItem> _propsContextMenuRef = null!;

    /// <summary>
    /// After LoadAll these are the very lists assigned as the roots' Children. Edits made through
    /// the tree therefore reach what SaveTmTree and SaveHardwareTree write. They are null only
    /// while loading.
    /// </summary>
    private List<CfTreeNode>? _tmsTreeNodes;
    private List<CfTreeNode>? _hwTreeNodes;

    /// <summary>
    /// True while loading or saving; _waitString holds the text of the current step.
    /// </summary>
    private bool _wait;
    private IReadOnlyCollection<string>? _timeZonesList;

    /// <summary>
    /// Set by every editing path, cleared by LoadAll and by a successful save.
    /// SaveIfDirtyWithQuestion only asks when it is set.
    /// </summary>
    private bool _isDirty;

    private bool _searchVisible;
    private List<TmsConfigSearch.SearchItem>? _searchResult;

    /// <summary>
    /// Per-pipe UI state taken from UserContext. _shouldGetContext makes the next OnAfterRender
    /// apply its splitter state.
    /// </summary>
    private TmsConfigContext _currentContext = new();
    private bool _shouldGetContext;

    private TelerikSplitter Splitter { get; set; } = null!;
    private TelerikTreeList<CfTreeNode>? _treeListRef = null;

    private DynamicPropertyGrid _propertyGridRef = null!;

    private IEnumerable<IPropertyGridProperty> _properties = [];

    /// <summary>
    /// When false, GetNodeProperties hides properties whose usage type is Optional.
    /// </summary>
    private bool _showOptional = false;

    /// <summary>
    /// Chooses property-menu entries from the runtime kind of the clicked grid property, and the
    /// first matching case wins. Info strings get no entries, strings and numerics get all three,
    /// and the other editable kinds get Multiply and SortBy without the increment. The menu is
    /// shown even when the list stays empty.
    /// </summary>
    private async Task OnPropertyMenuClick(DynamicPropertyGridMenuClickArgs args)
    {
        // Cleared first so entries from the previous click do not carry over.
        _propsMenuItems = [];

        switch (args.Property)
        {
            case PropertyGridPropertyInfoString:
                break;

            case PropertyGridPropertyString or IPropertyGridPropertyNumeric:
                _propsMenuItems.Add(new Multiply { Property = args.Property });
                _propsMenuItems.Add(new MultiplyWithIncrease { Property = args.Property });
                _propsMenuItems.Add(new SortBy { Property = args.Property });
                break;

            case PropertyGridPropertyValuesCheckbox
                or PropertyGridPropertyMultiline
                or PropertyGridPropertyDateTime
                or PropertyGridPropertyInputSelector
                or IPropertyGridValueTypeProperty
                or IPropertyGridPropertyWithSelector
                or IPropertyGridEnumProperty:
                _propsMenuItems.Add(new Multiply { Property = args.Property });
                _propsMenuItems.Add(new SortBy { Property = args.Property });
                break;
        }

        // The reference is assigned only after the menu component has rendered.
        if (_propsContextMenuRef is not null)
        {
            await _propsContextMenuRef.ShowAsync(args.PositionX, args.PositionY);
        }
    }


    /// <summary>
    /// Event handler for the tree's context menu, dispatching on the runtime type of the clicked
    /// entry. Group entries such as the "Add" and "Edit" headers are plain TreeContextMenuItem
    /// objects and match no case.
    /// </summary>
    private async void OnTreeMenuItemClickHandler(TreeContextMenuItem item)
    {
        switch (item)
        {
            case AddMenuItem add:
                await AddNode(add.Node!, add.Tag);
                break;

            case MoveMenuItem move:
                MoveNode(move.Node!, move.Direction);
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
                AllowNode(allow.Node!);
                break;

            case RestrictMenuItem restrict:
                RestrictNode(restrict.Node!);
                break;
        }

        // Rebind makes the tree list read the changed Children collections again after adds,
        // moves, deletes and pastes.
        _treeListRef?.Rebind();
    }

    /// <summary>
    /// All three operations work on the siblings of the selected node, so they need a selected node
    /// that has a parent with a child list.
    /// </summary>
    private async void OnPropsMenuItemClickHandler(PropMenuItem item)
    {
        if (!_selectedItems.Any() || _selectedItems.First()?.Parent?.Children is null)
        {
            return;
        }

        CfTreeNode selectedNode = _selectedItems.First()!;

        // A disabled property, or a user without the WriteConfig role, gets no bulk change even if
        // the menu was opened.
        if (!item.Property!.Enabled ||
            !ModifyAllowed)
        {
            return;
        }

        switch (item)
        {
            case MultiplyWithIncrease:
                MultiplyProperty(item.Property, selectedNode, true);
                break;
            
            case Multiply:
                MultiplyProperty(item.Property, selectedNode, false);
                break;
            
            case SortBy:
                await SortByProperty(item.Property, selectedNode);
                break;
        }
    }

    /// <summary>
    /// Builds the menu for the clicked row, then moves it up by half of any overflow past the
    /// bottom of the browser. Height is estimated as the largest child count at any menu level
    /// times RowHeight. Example: click at Y 900, eight children, browser height 1080. Then 900 +
    /// 8*44 = 1252 overflows by 172, so the menu opens at 900 - 86 = 814.
    /// </summary>
    private async Task OnMenuClick(CfTreeNode node, ButtonFlatMenuClickedArgs args)
    {
        if(_treeContextMenuRef is null)
        {
            return;
        }

        PrepareMenuItems(node);
        
        var browserDimensions = await JsInterop.GetBrowserDimensions();

        var menuY = args.PositionY + GetMaxMenuChildren(_menuItems) * RowHeight;
        var ovf = menuY - browserDimensions.Height;
        var adjustedY = ovf > 0 ? args.PositionY - ovf / 2 : args.PositionY;

        await _treeContextMenuRef.ShowAsync(args.PositionX, adjustedY);
    }

    /// <summary>
    /// Root nodes (no Parent) get only the "Add" entry. Other nodes also get Edit (copy, paste, two
    /// delete modes), Allow or Restrict depending on Disabled, Expand branch, and Move up and down.
    /// </summary>
    private void PrepareMenuItems(CfTreeNode node)
    {
        _menuItems =
        [
            new TreeContextMenuItem
            {
                Text = L.TmsConfig__ContextMenu_Add,
                Children = GetAddMenuItems(node)
            }
        ];

        if (node.Parent is null)
        {
            // 'Add' submenu only for the root node
            return;
        }

        _menuItems.Add(new TreeContextMenuItem
        {
            Text = L.TmsConfig__ContextMenu_Edit,
            Children =
            [
                new CopyMenuItem { Node = node },
                new PasteMenuItem { Node = node },

                new DeleteMenuItem
                {
                    Text = L.TmsConfig__ContextMenu_DeleteSelected, Node = node, DeleteOptions = DeleteOptions.Selected
                },

                new DeleteMenuItem
                {
                    Text = L.TmsConfig__ContextMenu_DeleteSelectedAndFollowing,
                    Node = node,
                    DeleteOptions = DeleteOptions.SelectedAndFollowing
                }
            ]
        });

        // Only the action that changes the current Disabled state is offered.
        if (node.Disabled)
        {
            _menuItems.Add(new AllowMenuItem
            {
                Node = node
            });
        }
        else
        {
            _menuItems.Add(new RestrictMenuItem
            {
                Node = node
            });
        }

        _menuItems.Add(new ExpandBranchMenuItem
        {
            Node = node
        });

        _menuItems.Add(new MoveMenuItem
            { Text = L.TmsConfig__ContextMenu_MoveUp, Direction = MoveDirection.Up, Node = node });
        _menuItems.Add(new MoveMenuItem
            { Text = L.TmsConfig__ContextMenu_MoveDown, Direction = MoveDirection.Down, Node = node });
    }

    /// <summary>
    /// Returns the "Add" submenu built from the node tag's Dependencies. It returns null when the
    /// node's tag is unknown, which leaves the "Add" header without children. Children that share a
    /// Branch value are grouped under an entry titled with the branch tag's display name. Example:
    /// dependencies A, B, C where B and C have Branch X give the entries A and X, with X holding B
    /// and C.
    /// </summary>
    private List<TreeContextMenuItem>? GetAddMenuItems(CfTreeNode rootNode)
    {
        if (!_tagsDict.TryGetValue(rootNode.Name, out var rootNodeTag))
        {

            return null;
        }

        Dictionary<string, TreeContextMenuItem> menu = new();

        foreach (var newNodeTag in rootNodeTag.NodeData.Dependencies)
        {
            // Dependencies that are not in the dictionary (including developer tags, which
            // OnInitializedAsync leaves out) or whose usage is None or Version2Only are not
            // offered.
            if (!_tagsDict.TryGetValue(newNodeTag, out var newNodeTagData)
                || newNodeTagData.UsageType is TagUsageType.None or TagUsageType.Version2Only)
            {
                continue;
            }

            // A child tag marked OneNodeOfTypeAllowed disappears from the menu once the node
            // already has a child with that name.
            if (rootNode.Children is not null && newNodeTagData.NodeData.OneNodeOfTypeAllowed &&
                rootNode.Children.Any(ch => ch.Name.Equals(newNodeTag)))
            {
                continue;
            }

            // When the node's own tag allows one child, nothing is offered once any child exists.
            if (rootNode.Children is not null && rootNodeTag.NodeData.OneChildAllowed &&
                rootNode.Children.Any())
            {
                continue;
            }

            var addItem = new AddMenuItem
            {
                Text = _tagsDict[newNodeTag].DisplayName.ValueOrFirst(LangCode),
                Tag = newNodeTag,
                Node = rootNode
            };

            var parentName = newNodeTagData.NodeData.Branch;

            // A branch container is created by the first dependency naming it, later dependencies
            // with the same branch are appended to it, and a branch name missing from the
            // dictionary drops the item.
            if (string.IsNullOrEmpty(parentName))
            {
                menu.Add(newNodeTag, addItem);
            }
            else if (menu.TryGetValue(parentName, out var parent))
            {
                parent.Children?.Add(addItem);
            }
            else if (_tagsDict.TryGetValue(parentName, out var parentTagData))
            {
                var container = new TreeContextMenuItem
                {
                    Text = parentTagData.DisplayName.ValueOrFirst(LangCode),
                    Children =
                    [
                        addItem
                    ],
                };

                menu.Add(parentName, container);
            }
        }

        return menu.Values.ToList();
    }

    /// <summary>
    /// Returns the largest child count found at any depth of the menu, or 0 for an empty menu.
    /// Example: "Add" with 3 entries, one of them a group of 6, and "Edit" with 4 gives 6.
    /// </summary>
    private int GetMaxMenuChildren(List<TreeContextMenuItem> menu)
    {
        if (!menu.Any())
        {
            return 0;
        }

        List<int> counters = [..menu.Select(GetMaxMenuItemChildren)];

        return counters.Max();
    }

    /// <summary>
    /// Counts this item's own children and recurses into each of them, so one long nested group
    /// sets the height estimate.
    /// </summary>
    private int GetMaxMenuItemChildren(TreeContextMenuItem item)
    {
        var children = item.Children;
        if (children is null)
        {
            return 0;
        }

        List<int> counters = [children.Count];

        counters.AddRange(children.Select(GetMaxMenuItemChildren));

        return counters.Max();
    }

    /// <summary>
    /// Key "1#O" carries the English display name. The Russian one comes from the __Nodes__ value
    /// set in OnInitializedAsync.
    /// </summary>
    private static void ParseLocalizedName(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.DisplayName["en"] = value;
    }

    /// <summary>
    /// Any "U" key marks the tag as a property, whatever its value. Enum.TryParse accepts either a
    /// member name or a number, so "2" and "Optional" both give Optional. A number outside the
    /// named values is stored as it is, and anything else falls back to Always.
    /// </summary>
    private static void ParseUsageType(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {

        tagData.IsProperty = true;

        if (!Enum.TryParse<TagUsageType>(value, out var usageType))
        {
            tagData.UsageType = TagUsageType.Always;
            return;
        }

        tagData.UsageType = usageType;
    }

    private static void ParseIsDeveloper(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Only the exact string "1" counts as true; "true", " 1" or an empty value give false. The
        // other flag parsers below follow the same rule.
        tagData.Developer = value == "1";
    }

    private static void ParseHint(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // The hint arrives encoded and is decoded by the shared helper before storing.
        tagData.Hint = TmPresentationUtil.DecodeWin1251Base64String(value);
    }

    private static void ParsePropertyTags(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Appends rather than replaces, so tags from a section pulled in through a "!" dependency
        // add to the list. Empty segments are dropped, so "a``b`" gives a and b.
        tagData.NodeData.PropTags.AddRange(value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList());
    }

    /// <summary>
    /// Entries are plain child tag names, except that an entry starting with "!" names another
    /// section, which GetTagData merges into this same TagData. Parsing of this value stops there.
    /// So "X`Y`!Z`W" adds X and Y, merges section Z, and does not add W.
    /// </summary>
    private static void ParseDependencies(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        var splitted = value.Split(Separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (var tag in splitted)
        {
            if (tag.StartsWith("!"))
            {
                GetTagData(schema, tag, tagData);
                return;
            }

            tagData.NodeData.Dependencies.Add(tag);
        }
    }

    private static void ParseUnLevel(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Marks a tag whose nodes bound the uniqueness scope that CheckUniqueness searches for key
        // properties.
        tagData.NodeData.UnLevel = value == "1";
    }

    private static void ParseOneChildAllowed(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.NodeData.OneChildAllowed = value == "1";
    }

    private static void ParseIsUnique(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Read both in the Add menu and in paste, which allow a second child with this tag name
        // under the same parent in neither case; AddNode also skips asking for a count.
        tagData.NodeData.OneNodeOfTypeAllowed = value == "1";
    }

    private static void ParseBranch(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // The tag name under which GetAddMenuItems groups this tag's "Add" entry.
        tagData.NodeData.Branch = value;
    }

    private static void ParsePropertyType(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // A value that does not parse leaves PropType at 0 (None), which GetNodeProperties shows
        // as a read-only info string.
        if (int.TryParse(value, out var propType))
        {
            tagData.PropertyData.PropType = propType;
        }
    }

    private static void ParseRuPrefix(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Prefix and postfix are placed around the value when GetNodeInfo builds a node's label
        // text.
        tagData.LocalizedPropertyData["ru"].Prefix = value;
    }

    private static void ParseEnPrefix(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.LocalizedPropertyData["en"].Prefix = value;
    }

    private static void ParseRuPostfix(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.LocalizedPropertyData["ru"].Postfix = value;
    }

    private static void ParseEnPostfix(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.LocalizedPropertyData["en"].Postfix = value;
    }

    private static void ParseIsKey(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.PropertyData.KeyProp = value == "1";
    }

    private static void ParseIsDisplay(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.PropertyData.DispProp = value == "1";
    }

    private static void ParseLowLimit(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Limits are applied to the grid editor only for NumberWithLimits properties; a value that
        // does not parse leaves the limit at 0.
        if (int.TryParse(value, out var lowLim))
        {
            tagData.PropertyData.LimLo = lowLim;
        }
    }

    private static void ParseHighLimit(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        if (int.TryParse(value, out var hiLim))
        {
            tagData.PropertyData.LimHi = hiLim;
        }
    }

    private static void ParseRuChoices(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Besides plain options, a choice may start with "<" for a template or special list, and
        // for Free properties the word "Multistring" selects the multiline editor.
        tagData.LocalizedPropertyData["ru"].Choices =
            value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    private static void ParseEnChoices(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        tagData.LocalizedPropertyData["en"].Choices =
            value.Split(Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    private static void ParseRuDefaultValue(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // Free properties get no default value, provided key "2" was already parsed for this tag.
        if (tagData.PropertyData.PropType == (int)PropTypes.Free)
        {
            return;
        }

        tagData.LocalizedPropertyData["ru"].DefValue = value;
    }

    private static void ParseEnDefaultValue(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        if (tagData.PropertyData.PropType == (int)PropTypes.Free)
        {
            return;
        }

        tagData.LocalizedPropertyData["en"].DefValue = value;
    }

    private static void ParseSearchType(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        // A value that does not parse leaves SearchType at 0, which no case of
        // CheckPropForTmAddress handles.
        if (!int.TryParse(value, out var searchType))
        {
            return;
        }

        tagData.PropertyData.SearchType = searchType;
    }

    /// <summary>
    /// Parses TM type (i.e. STATUS, ANALOG) to set it in the node structure
    /// </summary>
    private static void ParseTmType(
        IniManager schema,
        string tagName,
        TagData tagData,
        string value)
    {
        if (!int.TryParse(value, out var tmType))
        {
            return;
        }

        tagData.PropertyData.TmType = tmType;
    }

    /// <summary>
    /// Jumps from a search result: closes the search panel and expands only the chain from the root
    /// to the node, so other expanded branches collapse. It then selects the node and fills the
    /// grid.
    /// </summary>
    private async Task OnGotoClick(CfTreeNode clickedNode)
    {
        _searchVisible = false;
        var expandedItems = ExpandUpToNode(clickedNode);
        await UpdateExpandedState(expandedItems);
        _selectedItems = [clickedNode];
        GetSelectedNodeProps(clickedNode);
    }
    /// <summary>
    /// Runs a search on the trimmed text. Address forms such as "#TC5:1:12" first get a direct
    /// structural lookup in the tms tree. A full scan of both trees then matches the same address
    /// or any property value containing the text.
    /// </summary>
    private void PerformSearch()
    {
        _searchText = _searchText.Trim();

        if (string.IsNullOrEmpty(_searchText))
        {
            return;
        }

        var searchResult = new List<TmsConfigSearch.SearchItem>();

        var tmType = 0;
        var ch = 0;
        var rtu = 0;
        var point = 0;


        if (_searchText.StartsWith('#'))
        {
            // #TCnn:rr:pp (#TCnn:rr:pp) - поиск по каналу, устройству, точке
            // #TTnn:rr:pp (#TInn:rr:pp, #PUnn:rr:pp)- поиск по типу, каналу, устройству, точке
            // в статусе также поле nn, если 0, то ищет по всем типам, а не сравнивает
            // номера каналов, устройств и точек - это делается, если компонент был пропущен

            if (_searchText.StartsWith("#TC"))
            {
                tmType = Consts.TmTypeStatus;
            }
            else if (_searchText.StartsWith("#TT"))
            {
                tmType = Consts.TmTypeAnalog;
            }

            // "#TC" gives statuses, "#TT" analogs, and "#TI" or "#PU" accumulators; any other
            // prefix keeps the type at 0.
            if (_searchText.StartsWith("#TI") || _searchText.StartsWith("#PU"))
            {
                tmType = Consts.TmTypeAccum;
            }

            // For "#TC5:1:12" this yields ["5", "1", "12"], giving ch 5, rtu 1 and point 12.
            var vals = _searchText.Length >= 3
                ? _searchText.Substring(3, _searchText.Length - 3).Split(':')
                : Array.Empty<string>();

            // Anything other than exactly three parts resets the type to 0, which disables both
            // address matches and leaves only the text match.
            if (vals.Length == 3)
            {
                // A part that does not parse becomes 0, because TryParse writes 0 on failure.
                int.TryParse(vals[0], out ch);
                int.TryParse(vals[1], out rtu);
                int.TryParse(vals[2], out point);
            }
            else
            {
                tmType = 0;
            }

            if (tmType != 0)
            {
                var ret = FindNodeInStructByTmAddress(tmType, ch, rtu, point);

                if (ret.node is not null)
                {
                    var nameAppend = GetNodeInfo(ret.node);

                    searchResult.Add(new TmsConfigSearch.SearchItem
                    {
                        Node = ret.node,
                        Text = $"{nameAppend.name} {nameAppend.append}"
                    });
                }
            }
        }

        // The scan compares the whole search text, including any leading "#", against property
        // values.
        searchResult.AddRange(FindNodesByTmAddressOrText(_cfTreeNodes, tmType, ch, rtu, point, _searchText)
            .Select(x =>
            {
                var nameAppend = GetNodeInfo(x);
                return new TmsConfigSearch.SearchItem
                {
                    Node = x,
                    Text = $"{nameAppend.name} {nameAppend.append}"
                };
            }));

        PopupService.ShowToast(
            string.Format(L.TmsConfig__Message_ConfigurationObjectsFound, searchResult.Count));

        _searchResult = searchResult;
    }

    /// <summary>
    /// Walks the nodes depth-first, each node before its children. Each property whose key is a
    /// known tag feeds the node's address accumulators. A node is added once for every such
    /// property whose value contains the text (ordinal, case-sensitive), and once more when the
    /// collected address equals the requested one.
    /// </summary>
    private List<CfTreeNode> FindNodesByTmAddressOrText(List<CfTreeNode> nodes, int tmType, int ch, int rtu, int point,
        string text)
    {
        var found = new List<CfTreeNode>();

        foreach (var cfTreeNode in nodes)
        {
            if (cfTreeNode.CfProperties is not null)
            {
                int nchr, nrtu, npnt, ntyp;

                // The accumulators restart at zero for every node, so an address is built only
                // from that node's own properties.
                nchr = nrtu = npnt = ntyp = 0;

                foreach (var (key, value) in cfTreeNode.CfProperties)
                {
                    if (!_tagsDict.TryGetValue(key, out var tagData))
                    {
                        continue;
                    }

                    CheckPropForTmAddress(tagData, value, ref ntyp, ref nchr, ref nrtu, ref npnt);

                    if (!value.Contains(text))
                    {
                        continue;
                    }

                    found.Add(cfTreeNode);
                }

                // A nonzero type is required, so a search with type 0 never matches by address.
                if (ntyp != 0 && ntyp == tmType && nchr == ch && nrtu == rtu && npnt == point)
                {
                    found.Add(cfTreeNode);
                }
            }

            if (cfTreeNode.Children is not null && cfTreeNode.Children.Any())
            {
                var foundchildren = FindNodesByTmAddressOrText(cfTreeNode.Children, tmType, ch, rtu, point, text);
                found.AddRange(foundchildren);
            }
        }

        return found;
    }

    /// <summary>
    /// Looks among the children of an RTU node for the point of the given type whose point number
    /// equals the given value, descending into the matching group nodes. It returns the first hit,
    /// or null; an unknown type matches nothing.
    /// </summary>
    private static CfTreeNode? CheckNodeChildrenForTypeAndPoint(CfTreeNode node, int tmType, int point)
    {
        CfTreeNode? resNode = null;

        if (node.Children is null)
            return resNode;

        foreach (var childnode in node.Children)
        {
            switch (tmType)
            {
                case Consts.TmTypeStatus: // = 1)
                    if (childnode.Name.Equals(Consts.Statuses))
                    {
                        resNode = CheckNodeChildrenForTypeAndPoint(childnode, tmType, point);
                        if (resNode is not null)
                            return resNode;
                        // A group without the point does not end the search; the remaining
                        // siblings are still checked.
                        continue;
                    }

                    if (childnode.CheckNodeForNameAndParam(Consts.Status, Consts.StatusPoint, point.ToString()))
                        return childnode;
                    break;

                case Consts.TmTypeAnalog: // = 2)
                    if (childnode.Name.Equals(Consts.Analogs))
                    {
                        resNode = CheckNodeChildrenForTypeAndPoint(childnode, tmType, point);
                        if (resNode is not null)
                            return resNode;
                        continue;
                    }

                    if (childnode.CheckNodeForNameAndParam(Consts.Analog, Consts.AnalogPoint, point.ToString()))
                        return childnode;
                    break;

                case Consts.TmTypeAccum: // = 3)
                    if (childnode.Name.Equals(Consts.Accums))
                    {
                        resNode = CheckNodeChildrenForTypeAndPoint(childnode, tmType, point);
                        if (resNode is not null)
                            return resNode;
                        continue;
                    }

                    if (childnode.CheckNodeForNameAndParam(Consts.Accum, Consts.AccumPoint, point.ToString()))
                        return childnode;
                    break;
            }
        }

        return resNode;
    }

    /// <summary>
    /// Resolves a channel, RTU and point address to the point node in the tms tree and to its name
    /// property, and returns (null, "") when nothing is found. Channels are matched on ChannelNum
    /// and RTUs on RTUNum, both compared as decimal text. The loop examines the first matching
    /// channel only, breaking after it.
    /// </summary>
    private (CfTreeNode? node, string name) FindNodeInStructByTmAddress(int tmType, int ch, int rtu, int point)
    {
        if (_tmsTreeNodes is null) return (null, string.Empty);

        foreach (var channel in _tmsTreeNodes.Where(node =>
                     node.CheckNodeForNameAndParam(Consts.Channel, Consts.ChannelNum, $"{ch}")))
        {
            if (channel.Children is null)
            {
                break;
            }

            var foundNodes = channel.Children
                .Where(child => child.CheckNodeForNameAndParam(Consts.Rtu, Consts.RtuNum, $"{rtu}"))
                .Select(child => CheckNodeChildrenForTypeAndPoint(child, tmType, point))
                .Where(pointNode => pointNode?.CfProperties != null);

            foreach (var node in foundNodes)
            {
                switch (tmType)
                {
                    case Consts.TmTypeStatus:
                        return (node, node!.CfProperties.ValueOrDefault(Consts.StatusName, string.Empty));

                    case Consts.TmTypeAnalog:
                        return (node, node!.CfProperties.ValueOrDefault(Consts.AnalogName, string.Empty));

                    case Consts.TmTypeAccum:
                        return (node, node!.CfProperties.ValueOrDefault(Consts.AccumName, string.Empty));
                }
            }

            break;
        }

        return (null, string.Empty);
    }

    /// <summary>
    /// Updates the caller's address accumulators from one property. A nonzero TmType on the tag
    /// sets the type, and SearchType chooses which part or parts of the value are read. A failed
    /// parse writes 0 through the ref argument, so "5:x:3" sets rtu to 0. A full address with other
    /// than three parts leaves all three values unchanged.
    /// </summary>
    private static void CheckPropForTmAddress(TagData propTag,
        string value,
        ref int tmType,
        ref int ch,
        ref int rtu,
        ref int point)
    {
        if (propTag.PropertyData.TmType != 0)
        {
            tmType = propTag.PropertyData.TmType;
        }

        switch (propTag.PropertyData.SearchType)
        {
            case Consts.SearchTypeChRtuPoint:

                var vals = value.Split(':', StringSplitOptions.RemoveEmptyEntries);

                if (vals.Length == 3)
                {
                    int.TryParse(vals[0], out ch);
                    int.TryParse(vals[1], out rtu);
                    int.TryParse(vals[2], out point);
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
            // For "2 analog" the first word gives type 2; a first word that is not a number resets
            // the type to 0.
            case Consts.SearchTypeTmType:
                var nums = value.Split(' ');
                if (nums.Length != 0)
                {
                    int.TryParse(nums[0], out tmType);
                }

                break;
        }
    }

    /// <summary>
    /// Returns the node's display name, its image data URI and an appended text made of its key or
    /// displayed property values, each written as " {prefix}{value}{postfix}". When the properties
    /// seen so far give a full address (type nonzero, channel 0 or more, RTU and point above 0),
    /// the point's name from the tms tree is added after each later displayed value.
    /// </summary>
    private (string name, string append, string imageUri) GetNodeInfo(CfTreeNode aNode)
    {
        var nodeName = string.Empty;
        var propertiesValuesString = string.Empty;
        var imageUri = string.Empty;

        var tmType = 0;
        // The channel starts at -1 so that channel 0 can be told apart from "no channel seen"; RTU
        // and point must be positive.
        var ch = -1;
        var rtu = 0;
        var point = 0;

        if (!_tagsDict.TryGetValue(aNode.Name, out var nodeData))
        {
            return (name: nodeName, append: propertiesValuesString, imageUri: imageUri);
        }

        nodeName = nodeData.DisplayName.ValueOrFirst(LangCode);

        imageUri = nodeData.NodeData.ImageDataUri;

        if (aNode.CfProperties is null)
        {
            return (name: nodeName, append: propertiesValuesString, imageUri: imageUri);
        }


        foreach (var tag in nodeData.NodeData.PropTags)
        {
            if (!_tagsDict.TryGetValue(tag, out var tagData)
                || !aNode.CfProperties.TryGetValue(tag, out var value))
            {
                continue;
            }

            // The address is collected before the display filter below, so hidden properties still
            // help resolve the point name.
            CheckPropForTmAddress(tagData, value, ref tmType, ref ch, ref rtu, ref point);

            var propData = tagData.PropertyData;

            if (propData is { KeyProp: false, DispProp: false })
            {
                continue;
            }

            if (string.IsNullOrEmpty(value))
            {
                continue;
            }

            var prefix = tagData.LocalizedPropertyData.ValueOrFirst(LangCode).Prefix;
            var postfix = tagData.LocalizedPropertyData.ValueOrFirst(LangCode).Postfix;

            if (tmType != 0 &&
                ch >= 0 &&
                rtu > 0 &&
                point > 0)
            {
                var tmpRes = FindNodeInStructByTmAddress(tmType, ch, rtu, point);
                if (!string.IsNullOrEmpty(tmpRes.name))
                {
                    value = $"{value} {tmpRes.name}";
                }
            }

            propertiesValuesString = $"{propertiesValuesString} {prefix}{value}{postfix}";
        }

        return (name: nodeName, append: propertiesValuesString, imageUri: imageUri);
    }

    /// <summary>
    /// Converts a grid property's value into the stored string, using the tag's PropType. The
    /// result is null when the tag is unknown, when the type has no case (None, Fixed, Computer),
    /// or when a numeric value is empty or of another type. OnPropertiesChange then skips the
    /// property and MultiplyProperty removes it from siblings. Example: StringNoBlanks "a b c "
    /// becomes "abc", and decimal 2.5 becomes "2.5000000000".
    /// </summary>
    private (string? propertyValue, TagData? tagData) PropToString(IPropertyGridProperty prop)
    {
        string? res = null;

        if (!_tagsDict.TryGetValue(prop.Name, out var tagData))
        {
            return (propertyValue: res, tagData: tagData);
        }

        string? resString = null;

        int intVal;

        switch ((PropTypes)tagData.PropertyData.PropType)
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

                var value = prop.Value;

                if (value is int)
                {
                    intVal = (int)value;
                    resString = $"{intVal}";
                }

                break;

            case PropTypes.DecimalNumber:

                var floatValue = prop.Value;

                if (floatValue is decimal decimalVal)
                {
                    resString = decimalVal.ToString(
                        Consts.Fformat,
                        CultureInfo.InvariantCulture);
                }

                break;
        }

        if (resString is not null)
        {
            res = resString;
        }

        return (propertyValue: res, tagData: tagData);
    }


    /// <summary>
    /// Returns false when another node with the edited node's tag name already has newValue for the
    /// property (ordinal equality). Without a parent argument the scope is found first: for a key
    /// property, walk up to the nearest ancestor whose tag is UnLevel. Non-key properties, unknown
    /// tags, or no such ancestor give true.
    /// </summary>
    private bool CheckUniqueness(CfTreeNode editedNode, string propName, string newValue,
        CfTreeNode? parent = null)
    {
        CfTreeNode? referenceNode = null;

        if (parent is null)
        {
            if (_tagsDict.TryGetValue(propName, out var prop))
            {
                if (prop.PropertyData.KeyProp)
                {
                    referenceNode = editedNode.Parent;
                    while (referenceNode is not null)
                    {

                        if (_tagsDict.TryGetValue(referenceNode.Name, out var nodeTag))
                        {
                            if (nodeTag.NodeData.UnLevel)
                            {
                                break;
                            }
                        }

                        referenceNode = referenceNode.Parent;
                    }
                }
            }
        }
        else
        {
            referenceNode = parent;
        }

        if (referenceNode?.Children is null)
        {
            return true;
        }

        // Nodes with the same tag name are compared, the edited node itself excluded by reference.
        // Other nodes are searched recursively, so matches are found at any depth under the scope.
        foreach (var node in referenceNode.Children)
        {
            if (node.Name.Equals(editedNode.Name))
            {
                if (node != editedNode &&
                    node.CfProperties is not null &&
                    node.CfProperties.TryGetValue(propName, out var val) &&
                    val.Equals(newValue))
                {
                    return false;
                }
            }
            else
            {
                if (!CheckUniqueness(editedNode, propName, newValue, node))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// With start true the list holds the ancestors from the root down, then the node, then its
    /// descendants in pre-order. Example: root R &gt; A &gt; B, where B has children C and D;
    /// calling with B gives [R, A, B, C, D]. Recursive calls pass false so ancestors are added only
    /// once.
    /// </summary>
    private static List<CfTreeNode> GetNodesSubtree(CfTreeNode aNode, bool start = true)
    {
        List<CfTreeNode> nodes = [aNode];

        if (start)
        {
            var parent = aNode.Parent;

            while (parent != null)
            {
                nodes.Insert(0, parent);
                parent = parent.Parent;
            }
        }

        if (aNode.Children == null)
        {
            return nodes;
        }

        foreach (var node in aNode.Children)
        {
            nodes.AddRange(GetNodesSubtree(node, false));
        }

        return nodes;
    }

    /// <summary>
    /// Returns the chain from the root down to the node, the set of rows that must be expanded for
    /// the node to be visible.
    /// </summary>
    private static List<CfTreeNode> ExpandUpToNode(CfTreeNode node)
    {
        var expandedItems = new List<CfTreeNode> { node };
        var parent = node.Parent;

        while (parent is not null)
        {
            expandedItems.Add(parent);
            parent = parent.Parent;
        }

        expandedItems.Reverse();

        return expandedItems;
    }

    /// <summary>
    /// Clears clashing properties in a subtree, a node before its children. Any property whose
    /// value fails CheckUniqueness against the rest of the tree is removed. PasteNode runs it after
    /// attaching a pasted subtree.
    /// </summary>
    private void CascadingRemoveNotUniqueProps(CfTreeNode aNode)
    {
        if (aNode.CfProperties is not null)
        {
            // Keys are collected first because removing from a dictionary while enumerating it
            // throws.
            var keysToRemove = new List<string>();

            foreach (var (key, value) in aNode.CfProperties)
            {
                if (!CheckUniqueness(aNode, key, value))
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (var key in keysToRemove)
            {
                aNode.CfProperties.Remove(key);
            }
        }

        if (aNode.Children is null)
        {
            return;
        }

        foreach (var child in aNode.Children)
        {
            CascadingRemoveNotUniqueProps(child);
        }
    }

    /// <summary>
    /// Compares two sibling nodes by one property for SortByProperty. Strings compare ordinally and
    /// numbers by the difference of their parsed values, so "10" sorts after "9". Missing or
    /// unparsable numbers count as 0, a missing string counts as empty, and other types compare
    /// equal.
    /// </summary>
    private static int CompareNodesByProp(CfTreeNode x, CfTreeNode y, string propName, TagData tagData)
    {
        var res = 0;

        switch ((PropTypes)tagData.PropertyData.PropType)
        {
            case PropTypes.String:
            case PropTypes.StringNoBlanks:

                var valueNodeX = x.CfProperties.GetValueOrDefault(propName, string.Empty);
                var valueNodeY = y.CfProperties.GetValueOrDefault(propName, string.Empty);


                res = string.Compare(valueNodeX, valueNodeY, StringComparison.Ordinal);
                break;

            case PropTypes.Number:
            case PropTypes.NumberWithLimits:

                int.TryParse(x.CfProperties.GetValueOrDefault(propName, string.Empty), out var intValueNodeX);
                int.TryParse(y.CfProperties.GetValueOrDefault(propName, string.Empty), out var intValueNodeY);

                res = intValueNodeX - intValueNodeY;
                break;

            case PropTypes.ChoiceDistinct:
                break;
            case PropTypes.Computer:
                break;
        }

        return res;
    }

    private void OnRowSelected(TreeListRowClickEventArgs args)
    {
        if (args.Item is not CfTreeNode node)
        {
            return;
        }

        GetSelectedNodeProps(node);
    }

    /// <summary>
    /// Fills the grid for a node. Roots and nodes with an unknown tag get an empty property list.
    /// </summary>
    private void GetSelectedNodeProps(CfTreeNode node)
    {
        if (!_tagsDict.TryGetValue(node.Name, out var tagData) || node.Parent is null)
        {
            // Property grid on root node
            _properties = [];
            return;
        }

        var nodeProperties = GetNodeProperties(node, tagData);

        _properties = nodeProperties;
    }

    /// <summary>
    /// Builds one grid property per schema property tag, in the tag's PropTags order. A stored
    /// value wins over the localized default. Only Always and Optional usage types are editable,
    /// and only for users with the WriteConfig role. Tags without a case here, such as Computer,
    /// are not shown.
    /// </summary>
    private List<IPropertyGridProperty> GetNodeProperties(CfTreeNode node, TagData tagData)
    {
        var props = new List<IPropertyGridProperty>();

        if (node.Parent is null)
        {
            return props;
        }

        foreach (var tag in tagData.NodeData.PropTags)
        {
            if (!_tagsDict.TryGetValue(tag, out var tagMarker))
            {
                continue;
            }

            // Optional properties appear only after the user turns on optional properties.
            var isVisible = tagMarker.UsageType != TagUsageType.Optional || _showOptional;

            if (!isVisible)
            {
                continue;
            }

            var name = _tagsDict[tag].DisplayName.ValueOrFirst(LangCode);

            var valueString = node.CfProperties.ValueOrDefault(tag,
                _tagsDict[tag].LocalizedPropertyData.ValueOrFirst(LangCode).DefValue);

            var type = (PropTypes)_tagsDict[tag].PropertyData.PropType;

            var enabled = _tagsDict[tag].UsageType switch
            {
                TagUsageType.Always => true,
                TagUsageType.Optional => true,
                _ => false
            };

            enabled = enabled && ModifyAllowed;

            switch (type)
            {
                case PropTypes.String:
                case PropTypes.StringNoBlanks:
                case PropTypes.File:
                case PropTypes.Directory:
                    // The display name is matched anywhere against "password" or "пароль", first
                    // letter in either case, to mask the input.
                    var isPassword = PasswordRegex().IsMatch(name);
                    var strOptionsS = new PropertyGridStringPropertyOptions
                    { Name = tag, DisplayName = name, Enabled = enabled, IsPassword = isPassword, HasMenu = true };
                    var stringProperty = new PropertyGridPropertyString(valueString, strOptionsS);
                    props.Add(stringProperty);
                    break;

                case PropTypes.Number:
                case PropTypes.NumberWithLimits:

                    var intProperty = GetIntProperty(tag, valueString, _tagsDict[tag], type, enabled);
                    props.Add(intProperty);
                    break;

                // ChoiceDistinct with exactly two yes/no choices becomes a checkbox; every other
                // choice list becomes a selector.
                case PropTypes.ChoiceDistinct or PropTypes.ChoiceCustom:
                    var choices = _tagsDict[tag].LocalizedPropertyData.ValueOrFirst(LangCode).Choices;

                    var choiceProperty = IsValuesCheckboxProp(choices, (PropTypes)_tagsDict[tag].PropertyData.PropType)
                        ? GetSwitchProperty(tag, valueString, _tagsDict[tag], enabled)
                        : GetSelectorProperty(tag, valueString, _tagsDict[tag], choices, enabled);

                    props.Add(choiceProperty);
                    break;

                case PropTypes.DecimalNumber:

                    var floatProperty = GetDecimalProperty(tag, valueString, _tagsDict[tag], enabled);
                    props.Add(floatProperty);
                    break;

                // Free properties use the multiline editor when their choices include
                // "Multistring", and a selector over their choices otherwise.
                case PropTypes.Free:

                    var chs = _tagsDict[tag].LocalizedPropertyData.ValueOrFirst(LangCode).Choices;
                    var displayInFreeType = chs.Contains("Multistring")
                        ? GetTextAreaProperty(tag, valueString, _tagsDict[tag], enabled)
                        : GetSelectorProperty(tag, valueString, _tagsDict[tag], chs, enabled);

                    props.Add(displayInFreeType);

                    break;

                // These are shown as info strings, which OnPropertyMenuClick gives no menu
                // entries, and PropToString returns null for them so grid changes are never
                // stored.
                case PropTypes.None:
                case PropTypes.Fixed:

                    var infoOptsS = new PropertyGridPropertyOptions
                    {
                        Name = tag, DisplayName = _tagsDict[tag].DisplayName.ValueOrFirst(LangCode), Enabled = true
                    };

                    var infoStringProperty = new PropertyGridPropertyInfoString(valueString, infoOptsS);
                    props.Add(infoStringProperty);
                    break;
            }
        }

        return props;
    }

    /// <summary>
    /// Parses the stored text as an integer, or as a number followed by whitespace and a comment,
    /// so "15 sec" gives 15. If neither parse succeeds the editor starts empty (null). Schema
    /// limits apply only to NumberWithLimits.
    /// </summary>
    private IPropertyGridProperty GetIntProperty(
        string propertyName,
        string valueString,
        TagData tagData,
        PropTypes propertyType,
        bool enabled)
    {
        int? value = null;

        if (int.TryParse(valueString, out var number))
        {
            value = number;
        }
        else
        {
            var match = IntWithCommentRegex().Match(valueString);

            if (match.Success)
            {
                value = int.Parse(match.Groups[1].Value);
            }
        }

        var intProperty = new PropertyGridPropertyNumeric<int?>();

        var options =
            new PropertyGridNumericPropertyOptions<int?>
            {
                Name = propertyName,
                DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
                Enabled = enabled,
                HasMenu = true
            };

        if (propertyType == PropTypes.NumberWithLimits)
        {
            options.MinimumValue = tagData.PropertyData.LimLo;
            options.MaximumValue = tagData.PropertyData.LimHi;
        }
        
        intProperty.Initialize(value, options);
        
        return intProperty;
    }

    /// <summary>
    /// Builds a checkbox that stores one of two strings. The defaults "-" and "+" are replaced by
    /// the last choice starting with "-" or with "+". Choices "-(no)" and "+(yes)" become the no
    /// and yes values.
    /// </summary>
    private IPropertyGridProperty GetSwitchProperty(
        string propertyName,
        string valueString,
        TagData tagData,
        bool enabled)
    {
        // default no
        var val = "-";

        // default yes
        var yes = "+";

        var choices = tagData.LocalizedPropertyData.ValueOrFirst(LangCode).Choices;

        foreach (var choice in choices)
        {
            if (choice.StartsWith("-"))
            {
                val = choice;
                continue;
            }

            if (!choice.StartsWith("+"))
            {
                continue;
            }

            yes = choice;
        }

        var switchProp = new PropertyGridPropertyValuesCheckbox();

        var options = new PropertyGridValuesCheckboxProperty
        {
            Name = propertyName,
            DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
            Enabled = enabled,
            HasMenu = true,
            NoValue = val,
            YesValue = yes
        };

        switchProp.Initialize(valueString, options);

        return switchProp;
    }

    /// <summary>
    /// Builds a selector's options from the choices. Plain choices are used as they are, and the
    /// first choice starting with "&lt;" ends the loop after being expanded. An expansion is the
    /// time zone list, a server directory listing, or a template "&lt;TAG;pattern&gt;" run over the
    /// children of the top-level tms node named TAG. Each %KEY% in the pattern is replaced by that
    /// child's property KEY.
    /// </summary>
    private IPropertyGridProperty GetSelectorProperty(
        string propertyName,
        string valueString,
        TagData tagData,
        List<string> choices,
        bool enabled)
    {
        var items = new List<TextValueItem<string>>();

        foreach (var choice in choices)
        {
            if (_cfTreeNodes is not null && choice.StartsWith('<'))
            {
                // If the time zone list has not loaded, this choice falls through to the template
                // parse, splits into a single part and is skipped.
                if (choice.Equals(Consts.TZones) && _timeZonesList != null)
                {
                    items.AddRange(_timeZonesList.Select(tmpTimezone => new TextValueItem<string>()
                    {
                        Value = tmpTimezone,
                        Text = tmpTimezone
                    }));
                    break;
                }

                if (choice.StartsWith(Consts.Files) && OikConn != null)
                {
                    var path = choice[Consts.Files.Length..];
                    // Blocks on the directory listing, because this builder is not async.
                    var files = OikConn.CfsApi.GetFilesInDirectory(path).Result;

                    items.AddRange(files.Select(fileName => new TextValueItem<string>()
                    {
                        Value = fileName,
                        Text = fileName
                    }));

                    break;
                }


                var template = choice.Split(['<', '>', ';'], StringSplitOptions.RemoveEmptyEntries);

                // A template needs both a node name and a pattern; otherwise the next choice is
                // tried.
                if (template.Length <= 1 || _tmsTreeNodes is null)
                {
                    continue;
                }

                var tmpNode = _tmsTreeNodes.Find(n => n.Name.Equals(template[0]));

                if (tmpNode is null)
                {
                    continue;
                }

                var matches = Regex.Matches(template[1], @"%(.*?)%");

                foreach (var child in tmpNode.Children!)
                {
                    var newValue = template[1];

                    var count = 0;

                    foreach (Match match in matches)
                    {
                        if (!child.CfProperties!.TryGetValue(match.Groups[1].Value, out var propValueString))
                        {
                            continue;
                        }

                        newValue = newValue.Replace(match.Groups[0].Value, propValueString);
                        count++;
                    }

                    // Children missing any placeholder key produce no option. Example:
                    // "<T;%A%:%B%>" with a child where A is "3" and B is "x y" gives "3:xy" once
                    // spaces are removed.
                    if (count != matches.Count)
                    {
                        continue;
                    }

                    newValue = newValue.Replace(" ", "");

                    items.Add(new TextValueItem<string>() { Value = newValue, Text = newValue });
                }

                break;
            }
            else
            {
                items.Add(new TextValueItem<string>() { Value = choice, Text = choice });
            }
        }

        var selector = new SelectorProperty<string>
        {
            Value = valueString,
            Options = items
        };

        // ChoiceCustom gets the input selector; ChoiceDistinct and Free get the plain selector.
        var prop = tagData.PropertyData.PropType == (int)PropTypes.ChoiceCustom
            ? new PropertyGridPropertyInputSelector()
            : new PropertyGridPropertyWithSelector<string>();

        var options = new PropertyGridPropertyOptions
        {
            Name = propertyName,
            DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
            Enabled = enabled,
            HasMenu = true
        };

        prop.Initialize(selector, options);
        
        return prop;
    }

    /// <summary>
    /// Parses the stored text as an invariant-culture decimal, or as a decimal followed by
    /// whitespace and a comment, so "2.5 V" gives 2.5. "1,5" matches neither form and leaves the
    /// editor empty.
    /// </summary>
    private IPropertyGridProperty GetDecimalProperty(
        string propertyName,
        string valueString,
        TagData tagData,
        bool enabled)
    {
        decimal? value = null;

        if (decimal.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            value = number;
        }
        else
        {
            var match = DecimalWithCommentRegex().Match(valueString);

            if (match.Success)
            {
                // As with integers, an empty or lone-dot group makes decimal.Parse throw. Both
                // parses use the invariant culture the value is stored in.
                value = decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            }
        }

        var prop = new PropertyGridPropertyNumeric<decimal?>();

        var options =
            new PropertyGridNumericPropertyOptions<decimal?>
            {
                Name = propertyName,
                DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
                Enabled = enabled,
                HasMenu = true
            };

        prop.Initialize(value, options);
        
        return prop;
    }

    private IPropertyGridProperty GetTextAreaProperty(
        string propertyName,
        string valueString,
        TagData tagData,
        bool enabled)
    {
        var options = new PropertyGridStringPropertyOptions
        {
            Name = propertyName,
            DisplayName = tagData.DisplayName.ValueOrFirst(LangCode),
            Enabled = enabled,
            HasMenu = true
        };

        // Stored multiline text uses the separator for line breaks plus a leading separator, so
        // "`a`b" is shown as "a\nb". OnPropertiesChange and MultiplyProperty apply the reverse
        // mapping.
        valueString = valueString.TrimStart(Separator).Replace(Separator, '\n');

        return new PropertyGridPropertyMultiline(valueString, options);
    }

    /// <summary>
    /// True only for non-ChoiceCustom lists of exactly two choices, each containing a sign followed
    /// by "(no)" or "(yes)", in Russian or English. The sign is "-" for no and "+" for yes, and
    /// whitespace may sit between sign and bracket.
    /// </summary>
    private static bool IsValuesCheckboxProp(List<string> choices, PropTypes type)
    {
        var noRegex = new Regex(@"\-\s*\((нет|no)\)", RegexOptions.Compiled);
        var yesRegex = new Regex(@"\+\s*\((да|yes)\)", RegexOptions.Compiled);

        return type != PropTypes.ChoiceCustom &&
               choices.Count == 2 &&
               choices.All(x => noRegex.IsMatch(x) || yesRegex.IsMatch(x));
    }

    /// <summary>
    /// Rebuilds both trees under new synthetic roots. Each file loads in its own try block, so one
    /// failure still leaves the other tree, and error messages are joined. A tree that failed
    /// becomes an empty list. _isDirty is cleared even when loading fails.
    /// </summary>
    private async Task LoadAll()
    {
        _wait = true;

        var errString = "";

        // The roots exist before loading because they are passed as the parent of the loaded
        // top-level nodes.
        var cfTreeNodes = new List<CfTreeNode>
        {
            new("TM_SERVER", null),
            new("TELEMETRY", null)
        };

        _tmsTreeNodes = null;
        _hwTreeNodes = null;

        try
        {
            _waitString = L.TmsConfig__LoadingTmTree;
            // Renders the wait text before each load starts.
            await InvokeAsync(StateHasChanged);

            _tmsTreeNodes = await LoadCfgFile(PipeName!, "tms.cfg", cfTreeNodes.ElementAt(0));
        }
        catch (Exception ex)
        {
            errString += ex.Message;
        }

        try
        {
            _waitString = L.TmsConfig__LoadingEquipmentTree;
            await InvokeAsync(StateHasChanged);

            _hwTreeNodes = await LoadCfgFile(PipeName!, "hw.cfg", cfTreeNodes.ElementAt(1));
        }
        catch (Exception ex)
        {
            errString += ex.Message;
        }

        if (_tmsTreeNodes is null)
        {
            _tmsTreeNodes = [];
        }

        // The root's Children is the same list as _tmsTreeNodes, so saving that field saves the
        // edits made through the tree.
        cfTreeNodes.ElementAt(0).Children = _tmsTreeNodes;

        if (_hwTreeNodes is null)
        {
            _hwTreeNodes = [];
        }

        cfTreeNodes.ElementAt(1).Children = _hwTreeNodes;

        _cfTreeNodes = cfTreeNodes;

        _isDirty = false;

        // No toast is shown when the joined message contains "Code: 2" (or the Russian form), and
        // then any other load error in the same message is not shown either.
        if (!string.IsNullOrEmpty(errString) &&
            !Regex.IsMatch(errString, @"(Код|Code):\s2"))
        {
            PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
            Logger.LogError("{method name}: {error}", nameof(LoadAll), errString);
        }

        _wait = false;

        await InvokeAsync(StateHasChanged);
    }

    private async Task<List<CfTreeNode>> LoadCfgFile(string pipeName, string fileName, CfTreeNode? parent = null)
    {
        var (treeHandle, _) = await OikConn.CfsApi.OpenConfigurationTree(
            Path.Combine("TM_SERVER", pipeName, fileName));

        if (treeHandle != IntPtr.Zero)
        {
            var nodes = await OikConn.CfsApi.GetCfTree(treeHandle, parent);

            OikConn.CfsApi.FreeConfigurationTreeHandle(treeHandle);

            return nodes;
        }

        return [];
    }

    private async Task<(bool result, string err)> SaveCfgFile(
        List<CfTreeNode> cfTreeNodes,
        string pipeName,
        string fileName)
    {
        var res = false;
        var errString = "";

        try
        {
            var treeHandle = OikConn.CfsApi.CreateConfigurationTree(cfTreeNodes);

            if (treeHandle != IntPtr.Zero)
            {
                await OikConn.CfsApi.SaveConfigurationTree(treeHandle,
                    Path.Combine("TM_SERVER", pipeName, fileName));

                OikConn.CfsApi.FreeConfigurationTreeHandle(treeHandle);
                res = true;
            }
        }
        catch (Exception ex)
        {
            errString = ex.Message;
        }

        return (result: res, err: errString);
    }

    private static void GetTagData(IniManager schema, string tagName, TagData data)
    {
        // The "!" marking an included section is stripped here, so direct sections and sections
        // pulled in through dependencies are parsed the same way.
        var section = schema.GetPrivateSection(tagName.TrimStart('!'));

        foreach (var (key, value) in section)
        {
            if (!_parsingActions.TryGetValue(key, out var parseAction))
            {
                continue;
            }

            parseAction(schema, tagName, data, value);
        }
    }

    /// <summary>
    /// Asks whether to save only when there are unsaved edits; a declined question keeps the edits
    /// in memory.
    /// </summary>
    private async Task SaveIfDirtyWithQuestion()
    {
        if (!_isDirty)
        {
            return;
        }

        var questionModel = new ConfirmDialogModel(L.Dialog__Confirm__SaveChanges, L.Button__Save, "");

        var confirmResult = await PopupService.ConfirmAsync(questionModel);
        if (!confirmResult)
        {
            return;
        }

        await SaveAll();
    }

    /// <summary>
    /// Applies grid edits to the first selected node, the node the grid was built for. Each
    /// enabled, dirty property is converted, checked for uniqueness and either stored with a fresh
    /// change stamp or reported. Every handled property is marked clean, even rejected ones. When
    /// any value was rejected the grid list is not replaced and one toast lists all conflicts.
    /// </summary>
    private void OnPropertiesChange(IEnumerable<IPropertyGridProperty> newProperties)
    {
        // The page is marked dirty before any check, so even a fully rejected edit leads to the
        // save question.
        _isDirty = true;

        var properties = newProperties.ToList();

        var node = _selectedItems.First();

        var strErr = string.Empty;

        foreach (var prop in properties.Where(prop => prop is { Enabled: true, IsDirty: true }))
        {
            var propstr = PropToString(prop);

            if (propstr.propertyValue is null)
            {
                continue;
            }

            if (prop is PropertyGridPropertyMultiline)
            {
                propstr.propertyValue = Separator + propstr.propertyValue.Replace('\n', Separator);
            }

            if (CheckUniqueness(node, prop.Name, propstr.propertyValue!))
            {
                if (node.CfProperties.ContainsKey(prop.Name))
                {
                    node.CfProperties[prop.Name] = propstr.propertyValue!;
                }
                else
                {
                    node.CfProperties.Add(prop.Name, propstr.propertyValue!);
                }

                SetChangePropertyTimestampAndSignature(node);
            }
            else
            {
                strErr +=
                    string.Format(L.TmsConfig__Error_PropertyValueNotUnique,
                        prop.DisplayName, propstr.propertyValue);
            }

            prop.SetClean();
        }

        if (!string.IsNullOrEmpty(strErr))
        {
            PopupService.ShowToastError(strErr);
        }
        else
        {
            _properties = properties;
        }
    }

    /// <summary>
    /// Writes the change time (local time, invariant culture) into "g:cht". When computer
    /// information is available it also writes "user@address" into "g:chu". OnInitializedAsync adds
    /// both tags to every node with properties, so they appear in the grid.
    /// </summary>
    private void SetChangePropertyTimestampAndSignature(CfTreeNode node)
    {
        if (node.CfProperties.ContainsKey("g:cht"))
        {
            node.CfProperties["g:cht"] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            node.CfProperties.Add("g:cht", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        if (OikConn.ComputerInfo is null)
        {
            return;
        }

        if (node.CfProperties.ContainsKey("g:chu"))
        {
            node.CfProperties["g:chu"] = OikConn.ComputerInfo.UserName + "@" + OikConn.ComputerInfo.UserAddr;
        }
        else
        {
            node.CfProperties.Add("g:chu", OikConn.ComputerInfo.UserName + "@" + OikConn.ComputerInfo.UserAddr);
        }
    }

    /// <summary>
    /// The tree starts with every row collapsed.
    /// </summary>
    private static void OnStateInit(TreeListStateEventArgs<CfTreeNode> args)
    {
        args.TreeListState.ExpandedItems = new List<CfTreeNode>();
    }

    /// <summary>
    /// Expands the node's ancestors and its whole subtree, capped at MaxExpand nodes. It replaces
    /// the expanded state, so branches outside the chain collapse.
    /// </summary>
    private async Task ExpandBranch(CfTreeNode? rootNode)
    {
        if (rootNode is null)
        {
            return;
        }

        var branchNodes = GetNodesSubtree(rootNode).Take(Consts.MaxExpand).ToList();

        await UpdateExpandedState(branchNodes);

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Swaps the node with its neighbour among all siblings, whatever their tags. Example: [A, B,
    /// C] with B moved up gives [B, A, C]. Moving the first node up or the last one down does
    /// nothing and leaves _isDirty unchanged.
    /// </summary>
    private void MoveNode(CfTreeNode node, MoveDirection direction)
    {
        if (node?.Parent?.Children is null)
        {
            return;
        }

        var currentIndex = node.Parent.Children.IndexOf(node);
        var len = node.Parent.Children.Count;

        if (currentIndex == -1)
        {
            return;
        }

        switch (direction)
        {
            case MoveDirection.Up:
            {
                if (currentIndex <= 0)
                {
                    return;
                }

                node.Parent.Children.RemoveAt(currentIndex);
                node.Parent.Children.Insert(currentIndex - 1, node);
                _isDirty = true;
                break;
            }

            case MoveDirection.Down:
            {
                if (currentIndex >= len - 1)
                {
                    return;
                }

                node.Parent.Children.RemoveAt(currentIndex);
                node.Parent.Children.Insert(currentIndex + 1, node);
                _isDirty = true;
                break;
            }
        }
    }

    /// <summary>
    /// Asks for confirmation using the node's display text, then removes the node alone or the node
    /// and every sibling after it. Example: deleting B with "following" from [A, B, C, D] leaves
    /// [A]. The parent is then selected and shown in the grid.
    /// </summary>
    private async Task DeleteNodes(CfTreeNode? node, DeleteOptions options)
    {
        if (node is null)
        {
            return;
        }

        var (nodeName, nodeNameAppend, _) = GetNodeInfo(node);

        var questionStr = options == DeleteOptions.SelectedAndFollowing
            ? string.Format(L.Dialog__ConfirmDeleteComponentAndFollowing, nodeName + " " + nodeNameAppend)
            : string.Format(L.Dialog__ConfirmDeleteComponent, nodeName + " " + nodeNameAppend);

        var questionModel = new ConfirmDialogModel(questionStr, L.Button__Delete, "");

        var confirmResult = await PopupService.ConfirmAsync(questionModel);

        if (!confirmResult)
        {
            return;
        }

        if (options == DeleteOptions.SelectedAndFollowing)
        {
            // Only non-root nodes get the Edit submenu, so Parent is set here.
            var index = node.Parent!.Children!.IndexOf(node);

            if (index != -1)
            {
                node.Parent.Children.RemoveRange(index, node.Parent.Children.Count - index);
            }
        }
        else
        {
            node.Parent!.Children!.Remove(node);
        }

        _selectedItems = [node.Parent];

        _isDirty = true;

        if (node.Parent is not null)
        {
            GetSelectedNodeProps(node.Parent);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Flattens the node's subtree using the separator, serializes it as indented JSON that omits
    /// nulls, and puts it on the clipboard. PasteNode reverses these steps.
    /// </summary>
    private async Task CopyNode(CfTreeNode? node)
    {
        if (node is null)
        {
            return;
        }

        var flatList = node.ToFlatList(Separator);

        if (flatList is null)
        {
            return;
        }

        string jsonString;

        var nameAppend = GetNodeInfo(node);

        jsonString =
            JsonConvert.SerializeObject(flatList, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        await ClipboardService.WriteTextAsync(jsonString);

        PopupService.ShowToast(string.Format(L.TmsConfig__Message_ComponentCopied,
            nameAppend.name + " " + nameAppend.append));
    }

    private async Task PasteNode(CfTreeNode? node)
    {
        // We need the clipboard text for various checks
        var text = await ClipboardService.ReadTextAsync();
        var str = text.Trim();

        if (node is null || string.IsNullOrEmpty(str))
        {
            return;
        }

        try
        {
            // deserialization string in clipboard and check that there is exist node root node only 
            var deserialized = JsonConvert.DeserializeObject<List<CfTreeNode>>(str);
            // FromFlatList rebuilds the tree, and its first element is taken as the pasted root.
            var treeList = deserialized?.FromFlatList(Separator);
            if (treeList is null)
            {
                return;
            }

            var pastedNode = treeList.First();

            // Tries the clicked node first and then its parent: whichever first lists the pasted
            // tag in Dependencies receives the pasted node, appended at the end. Pasting onto a
            // node of the same kind as the copy therefore adds a sibling.
            var parent = node;
            for (var i = 0; i < 2; i++)
            {
                if (_tagsDict.TryGetValue(parent.Name, out var parentTag) &&
                    parentTag.NodeData.Dependencies.Contains(pastedNode.Name) &&
                    _tagsDict.TryGetValue(pastedNode.Name, out var pastedNodeData))
                {
                    // This single-instance check looks at the children of the node the paste
                    // attaches to.
                    if (pastedNodeData.NodeData.OneNodeOfTypeAllowed &&
                        parent.Children?.Find(n => n.Name.Equals(pastedNode.Name)) is not null)
                    {
                        break;
                    }

                    parent.Children ??= [];

                    pastedNode.Parent = parent;
                    parent.Children.Add(pastedNode);
                    _isDirty = true;

                    // Properties that would duplicate values elsewhere in their uniqueness scope
                    // are removed from the pasted subtree.
                    CascadingRemoveNotUniqueProps(pastedNode);

                    _selectedItems = [pastedNode];

                    var expandedItems = GetNodesSubtree(pastedNode).Take(Consts.MaxExpand).ToList();
                    await UpdateExpandedState(expandedItems);

                    await InvokeAsync(StateHasChanged);
                    break;
                }

                parent = parent.Parent;

                if (parent is null)
                {
                    break;
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Adds new empty nodes of a tag at the end of the node's children. The user is asked how many
    /// unless the tag allows only one per parent; a cancelled or non-numeric answer adds nothing,
    /// and so does a count of zero or less. Example: answering 3 appends three nodes and selects
    /// the last, whose grid shows default values.
    /// </summary>
    private async Task AddNode(CfTreeNode rootNode, string? newNodeTag)
    {
        if (!_tagsDict.TryGetValue(newNodeTag!, out var newNodeData) || rootNode is null)
        {
            return;
        }

        var numNodes = 1;

        if (!newNodeData.NodeData.OneNodeOfTypeAllowed)
        {
            var askAmount = new PromptDialogModel(L.TmsConfig__Dialog_AddedComponentsNumber,
                    L.Button__Ok,
                    "1",
                    PromptDialogModel.PromptType.Number)
                ;
            var res = await PopupService.PromptAsync(askAmount);

            if (res is not { Confirmed: true, Result: not null } ||
                !int.TryParse(res.Result, out numNodes))
            {
                return;
            }
        }

        if (numNodes <= 0)
        {
            return;
        }

        rootNode.Children ??= [];

        CfTreeNode? addedNode = null;

        for (var i = 0; i < numNodes; i++)
        {
            addedNode = new CfTreeNode(newNodeTag, rootNode) { CfProperties = [] };
            rootNode.Children.Add(addedNode);
            _isDirty = true;
        }

        _selectedItems = [addedNode!];

        GetSelectedNodeProps(addedNode!);

        StateHasChanged();
    }

    private void RestrictNode(CfTreeNode node)
    {
        if (node is null)
        {
            return;
        }

        // Sets Disabled on the node; PrepareMenuItems offers Allow or Restrict according to this
        // flag.
        node.Disabled = true;

        _isDirty = true;

        StateHasChanged();
    }

    private void AllowNode(CfTreeNode node)
    {
        if (node is null)
        {
            return;
        }

        node.Disabled = false;

        _isDirty = true;

        StateHasChanged();
    }

    /// <summary>
    /// Copies the value of one property of the selected node onto every later sibling with the same
    /// tag. A null value (for example an empty number) removes the property from those siblings
    /// instead. With increase, each copy gets the offset of its sibling position. Example: siblings
    /// [P "ch9", P, Q, P] give "ch10" and "ch12", because Q still counts.
    /// </summary>
    private void MultiplyProperty(IPropertyGridProperty property, CfTreeNode propertyNode, bool withIncrease)
    {
        var (newValue, tagData) = PropToString(property);

        if (tagData is null)
        {
            return;
        }

        if (newValue is not null && property is PropertyGridPropertyMultiline)
        {
            newValue = Separator + newValue.Replace('\n', Separator);
        }

        var nextCount = 1;

        var selectedNodeIndex = propertyNode.Parent!.Children!.IndexOf(propertyNode);

        if (selectedNodeIndex == -1)
        {
            return;
        }

        var i = selectedNodeIndex + 1;

        while (i < propertyNode.Parent.Children.Count)
        {
            var node = propertyNode.Parent.Children[i];

            if (node.Name.Equals(propertyNode.Name))
            {
                if (newValue is null)
                {
                    node.CfProperties!.Remove(property.Name);
                    i++;
                    nextCount++;
                    continue;
                }

                var valueToAdd = newValue;

                if (withIncrease)
                {
                    switch ((PropTypes)tagData.PropertyData.PropType)
                    {
                        case PropTypes.String
                            or PropTypes.StringNoBlanks:
                        {
                            // Counts the trailing digits: "ch009" has three, "abc" none.
                            var numericSymbolsCount = 0;
                            for (var j = valueToAdd.Length - 1; j >= 0; j--)
                            {
                                if (char.IsNumber(valueToAdd[j]))
                                {
                                    numericSymbolsCount++;
                                    continue;
                                }

                                break;
                            }

                            if (numericSymbolsCount > 0)
                            {
                                var strVal = valueToAdd[^numericSymbolsCount..];

                                // The digits are parsed as a number, so leading zeros are lost:
                                // "a007" with offset 1 becomes "a8".
                                if (float.TryParse(strVal, out var numericVal))
                                {
                                    valueToAdd = valueToAdd[..^numericSymbolsCount] +
                                                 $"{numericVal + nextCount}";
                                }
                            }
                            else
                            {
                                // Text with no trailing digits gets the offset appended, as
                                // "abc1", "abc2".
                                valueToAdd += $"{nextCount}";
                            }

                            break;
                        }
                        case PropTypes.Number or PropTypes.NumberWithLimits:
                        {
                            // Numbers simply add the offset: "10" becomes "11", then "12".
                            if (int.TryParse(valueToAdd, out var intVal))
                            {
                                valueToAdd = $"{intVal + nextCount}";
                            }

                            break;
                        }
                        case PropTypes.DecimalNumber:
                        {
                            if (float.TryParse(valueToAdd, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatVal))
                            {
                                valueToAdd = (floatVal + nextCount).ToString(
                                    Consts.Fformat,
                                    CultureInfo.InvariantCulture);
                            }

                            break;
                        }
                    }
                }

                node.CfProperties![property.Name] = valueToAdd;
                SetChangePropertyTimestampAndSignature(node);
                _isDirty = true;
            }

            i++;
            nextCount++;
        }

        // remove repeating values from the rest
        for (var j = selectedNodeIndex + 1; j < propertyNode.Parent.Children.Count; j++)
        {
            // Runs after all copies are written. A later same-tag sibling whose copied value fails
            // CheckUniqueness loses the property. For a key property inside an UnLevel scope,
            // plain copies clash with the source and are removed.
            var node = propertyNode.Parent.Children[j];

            if (!node.Name.Equals(propertyNode.Name) ||
                !node.CfProperties!.TryGetValue(property.Name, out var val) ||
                CheckUniqueness(node, property.Name, val))
            {
                continue;
            }

            node.CfProperties.Remove(property.Name);
        }
    }

    /// <summary>
    /// Sorts the parent's children that share the selected node's tag by one property, then moves
    /// them to the front in sorted order. Other siblings keep their order after them. Example:
    /// numbers [A1, B, A3, A2] give [A1, A2, A3, B].
    /// </summary>
    private async Task SortByProperty(IPropertyGridProperty property, CfTreeNode propertyNode)
    {
        var propertyData = PropToString(property);

        var tagData = propertyData.tagData;

        if (tagData is null)
        {
            return;
        }

        var sameNodesList =
            propertyNode.Parent!.Children!.FindAll(n => n.Name.Equals(propertyNode.Name));

        if (sameNodesList.Any())
        {
            sameNodesList.Sort((x, y) => CompareNodesByProp(x, y, property.Name, tagData));
        }

        foreach (var node in sameNodesList)
        {
            propertyNode.Parent.Children.Remove(node);
        }

        propertyNode.Parent.Children.InsertRange(0, sameNodesList);

        _isDirty = true;

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only runs for users with the WriteConfig role. Saves the tms tree and then the hardware
    /// tree. On success it reloads and maps the expanded rows and the selection onto the new node
    /// objects. A failed write shows a toast and keeps _isDirty set. Afterwards the user is asked
    /// about a backup in either case.
    /// </summary>
    private async Task SaveAll()
    {
        if (!ModifyAllowed)
        {
            return;
        }

        _wait = true;

        try
        {
            await SaveTmTree();
            await SaveHardwareTree();

            _isDirty = false;

            // LoadAll must run before the restore steps, because they look up the old nodes in the
            // newly loaded _cfTreeNodes.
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

        var questionModel = new ConfirmDialogModel(L.TmsConfig__Dialog_SaveAndBackup, L.Button__Save, "");

        var confirmResult = await PopupService.ConfirmAsync(questionModel);

        if (!confirmResult)
        {
            return;
        }

        if (OikConn.ComputerInfo is null)
        {
            PopupService.ShowToastError(L.Dialog__Error_SaveFailed);
            return;
        }

        // Server name 'pcsrv' because of 'if-archiver' implementation detail
        OikConn.InitiateBackup("pcsrv", PipeName!, false);
    }

    private async Task SaveTmTree()
    {
        // A missing or empty tree is not written, so SaveAll skips that file.
        if (_tmsTreeNodes is not { Count: > 0 })
        {
            return;
        }

        _waitString = L.TmsConfig__SavingTmTree;

        var (result, err) = await SaveCfgFile(_tmsTreeNodes, PipeName!, "tms.cfg");

        if (!result)
        {
            throw new Exception(err);
        }
    }

    private async Task SaveHardwareTree()
    {
        if (_hwTreeNodes is not { Count: > 0 })
        {
            return;
        }

        _waitString = L.TmsConfig__SavingHardware;

        var (result, err) = await SaveCfgFile(_hwTreeNodes, PipeName!, "hw.cfg");

        if (!result)
        {
            throw new Exception(err);
        }
    }

    /// <summary>
    /// Takes the expanded rows, which still refer to objects from before the reload, and finds
    /// equal nodes in the new tree. Rows with no equal node are dropped.
    /// </summary>
    private async Task RestoreExpandedState()
    {
        if (_treeListRef is null)
        {
            return;
        }

        var oldExpanded = _treeListRef.GetState().ExpandedItems;
        var newExpanded = new List<CfTreeNode>();

        foreach (var item in oldExpanded)
        {
            var foundItem = _cfTreeNodes.FindEqualNodeInTree(item, Separator);

            if (foundItem is not null)
            {
                newExpanded.Add(foundItem);
            }
        }

        await UpdateExpandedState(newExpanded);
    }

    /// <summary>
    /// Maps the selection onto the reloaded tree the same way and refreshes the grid from the first
    /// match.
    /// </summary>
    private void RestoreSelected()
    {
        var selectedList = new List<CfTreeNode>();

        foreach (var item in _selectedItems)
        {
            var foundItem = _cfTreeNodes.FindEqualNodeInTree(item, Separator);

            if (foundItem is not null)
            {
                selectedList.Add(foundItem);
            }
        }

        _selectedItems = selectedList;

        if (_selectedItems.Any())
        {
            GetSelectedNodeProps(_selectedItems.First());
        }
    }

    /// <summary>
    /// Toggles the clicked row in the expanded set; rows whose Children is null are ignored.
    /// TryGetValue returns the stored instance so that exact object is removed.
    /// </summary>
    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
        if (_treeListRef is null || args.Item is not CfTreeNode clickedNode || clickedNode.Children is null)
        {
            return;
        }

        var state = _treeListRef.GetState();

        var expandedHash = new HashSet<CfTreeNode>(state.ExpandedItems);

        if (expandedHash.TryGetValue(clickedNode, out var expandedNode))
        {
            expandedHash.Remove(expandedNode);
        }
        else
        {
            expandedHash.Add(clickedNode);
        }

        state.ExpandedItems = expandedHash;
        await _treeListRef.SetStateAsync(state);

        args.ShouldRender = true;
    }

    /// <summary>
    /// Replaces the whole expanded set with the given nodes rather than adding to it.
    /// </summary>
    private async Task UpdateExpandedState(List<CfTreeNode> items)
    {
        if (_treeListRef is null)
        {
            return;
        }

        var state = _treeListRef.GetState();
        state.ExpandedItems = items;
        await _treeListRef.SetStateAsync(state);
    }

    /// <summary>
    /// Height of one menu row, in the same units as the browser height that OnMenuClick compares it
    /// with.
    /// </summary>
    private const int RowHeight = 44;

    /// <summary>
    /// Registers this session with the server as editing the pipe's configuration. If other editors
    /// are returned, their names are shown in an alert. Only TmNativeException is caught and
    /// logged, so any other error reaches OnParametersSetAsync.
    /// </summary>
    private async Task GrabConfig()
    {
        if (!string.IsNullOrEmpty(PipeName))
        {
            try
            {
                var editingUsers = await OikConn.CfsApi.GrabTmsConfig(PipeName);

                if (editingUsers.Count > 0)
                {
                    var alertString = "Конфигурация подвергается редактировани. Список редактирующих пользователей:\n"
                                      + string.Join("\n", editingUsers);

                    await PopupService.AlertAsync(new AlertDialogModel(alertString, "OK"));
                }
            }
            catch (TmNativeException e)
            {
                Logger.LogError("Failed to grab config for pipe {pipe}: {exceptionMessage}", PipeName, e.Message);
            }
        }
    }

    /// <summary>
    /// Releases the pipe taken by GrabConfig; any failure is only logged, so leaving the page or
    /// switching pipes goes on.
    /// </summary>
    private async Task UnGrabConfig()
    {
        if (!string.IsNullOrEmpty(PipeName))
        {
            try
            {
                await OikConn.CfsApi.UnGrabTmsConfig(PipeName);
            }
            catch (Exception e)
            {
                Logger.LogError("Failed to ungrab config for pipe {pipe}: {exceptionMessage}", PipeName, e.Message);
            }
        }
    }

    /// <summary>
    /// True only for users in the WriteConfig role. It gates grid editing, the property menu
    /// operations and SaveAll.
    /// </summary>
    private bool ModifyAllowed => AuthService?.AuthenticationState is not null &&
                                  AuthService.AuthenticationState.User.IsInRole("WriteConfig");

    /// <summary>
    /// Runs only when PipeName changes. The steps are, in order: offer to save unsaved edits to the
    /// previous pipe and release its lock, pick or create the per-pipe UI context, then reload and
    /// lock the new pipe. Offering to save must come before LoadAll, because LoadAll replaces the
    /// trees and clears _isDirty.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_lastPipeName.Equals(PipeName))
        {
            return;
        }

        // SaveAll and UnGrabConfig read PipeName, so the previous name is put back while they run
        // and the new one restored afterwards.
        var newPipeName = PipeName;
        PipeName = _lastPipeName;
        await SaveIfDirtyWithQuestion();
        await UnGrabConfig();
        PipeName = newPipeName;

        if (PipeName != string.Empty)
        {
            // The context is created and stored the first time a pipe is opened, then reused.
            if (UserContext.TmsConfigContexts.TryGetValue(PipeName!, out var context))
            {
                _currentContext = context;
            }
            else
            {
                _currentContext = new TmsConfigContext();

                await UserContext.SetNamedContext(PipeName!, _currentContext);
            }

            _shouldGetContext = true;
        }

        _lastPipeName = PipeName!;

        // Clears the old roots so the tree shows nothing stale while LoadAll runs.
        _cfTreeNodes.Clear();

        await LoadAll();

        await GrabConfig();
    }

    /// <summary>
    /// Runs before the first OnParametersSetAsync, so the schema is ready before any tree loads. It
    /// fetches time zones and downloads tms_hlp.ini to a temporary file. Each __Nodes__ entry gives
    /// a tag name and its Russian display name. Only tags listed there enter _tagsDict, and
    /// property tags must be listed too to be found. Any failure shows a toast and may leave the
    /// dictionary partly filled.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _wait = true;
        try
        {
            _waitString = L.TmsConfig__LoadingDictionary;
            _timeZonesList = await OikConn.CfsApi.GetTimezones();
            var filePath = await OikConn.CfsApi.GetBasePath();
            var filename = Path.Combine(filePath, "tms_hlp.ini");
            var localSchema = Path.Combine(DirectoriesUtil.TempPath, "tms_hlp.ini");
            await OikConn.CfsApi.GetFile(localSchema, filename, 20000);

            using var schema = new IniManager(localSchema);
            _tagsDict = new Dictionary<string, TagData>();

            var nodes = schema.GetPrivateSection("__Nodes__");

            foreach (var (key, value) in nodes)
            {
                var data = new TagData { DisplayName = { ["ru"] = value } };
                GetTagData(schema, key, data);

                // Developer tags are left out entirely, so menus, grid and search never find them.
                if (data.Developer)
                {
                    continue;
                }

                // Every tag that has properties also gets the change-time and change-user tags
                // written by SetChangePropertyTimestampAndSignature.
                if (data.NodeData.PropTags.Any())
                {
                    data.NodeData.PropTags.Add("g:cht");
                    data.NodeData.PropTags.Add("g:chu");
                }

                _tagsDict[key] = data;
            }

            File.Delete(localSchema);
        }
        catch (Exception)
        {
            PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
        }

        _wait = false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Nobody can stop the user from having more than 1 Tms configure page opened at once
        // so we need separate context for each page
        // We still use the last changed context as initial state for every new opened page
        // and save context for closed pages

        if (!_shouldGetContext && (!firstRender || PipeName == string.Empty))
        {
            return;
        }

        // Applies the pipe's saved splitter layout once after the first render or after a pipe
        // change.
        if (_currentContext?.SplitterState is not null)
        {
            Splitter?.SetState(_currentContext.SplitterState);
        }

        _shouldGetContext = false;
    }

    /// <summary>
    /// Matches the word anywhere in a display name; it is not anchored.
    /// </summary>
    [GeneratedRegex("([pP]assword|[пП]ароль)")]
    private static partial Regex PasswordRegex();

    /// <summary>
    /// Group 1 holds the leading digits before one whitespace character: "15 sec" gives "15".
    /// </summary>
    [GeneratedRegex(@"^(\d*)\s(.*)$")]
    private static partial Regex IntWithCommentRegex();

    /// <summary>
    /// Group 1 holds a number with at most one dot before whitespace: "2.5 V" gives "2.5".
    /// </summary>
    [GeneratedRegex(@"^(\d*\.?\d*)\s(.*)$")]
    private static partial Regex DecimalWithCommentRegex();

    /// <summary>
    /// Stores the new splitter layout in the current pipe's context and saves the user context.
    /// </summary>
    private Task OnSplitterResize()
    {
        if (Splitter is not null)
        {
            _currentContext.SplitterState = Splitter.GetState();
            return UserContext.SaveContext();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the grid for the selected node so optional properties appear or disappear at once.
    /// </summary>
    private void OnShowOptionalClick()
    {
        _showOptional = !_showOptional;
        if (_selectedItems.Any()) GetSelectedNodeProps(_selectedItems.First()!);
    }

    /// <summary>
    /// When the page is closed the user is offered a save and the pipe is released before base
    /// disposal.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        await SaveIfDirtyWithQuestion();
        await UnGrabConfig();
        await base.DisposeAsyncCore();
    }

    /// <summary>
    /// None and Version2Only tags are never offered in the "Add" menu. Only Always and Optional are
    /// editable, and Optional is hidden until the user shows optional properties.
    /// </summary>
    private enum TagUsageType
    {
        None = 0,
        Always = 1,
        Optional = 2,
        Version2Only = 3
    }

    /// <summary>
    /// Values are the integers read from schema key "2"; GetNodeProperties picks the editor from
    /// them and PropToString converts values back.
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
    /// Selected removes one node; SelectedAndFollowing also removes every later sibling.
    /// </summary>
    private enum DeleteOptions
    {
        Selected = 0,
        SelectedAndFollowing = 1
    }

    /// <summary>
    /// Moves swap a node with its immediate neighbour among the parent's children.
    /// </summary>
    private enum MoveDirection
    {
        Up = 0,
        Down = 1,
    }
}
