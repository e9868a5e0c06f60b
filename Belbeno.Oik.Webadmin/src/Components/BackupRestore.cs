/*
 * Renders the backup and restore page: a log dialog, a horizontal splitter holding a tree list of
 * nodes and a grid of backup files, one shared context menu, and a hidden file input. Picking a
 * tree row calls SelectNode, which refills _selectedNodeFiles, and the grid shows that list. Each
 * tree row and each file row has a menu button. The button calls OnNodeMenuClick or
 * OnBackupMenuClick, which fill _menuItems and open the single context menu stored in _menuRef.
 * Clicks in that menu reach OnMenuItemClickHandler. References to the tree, splitter, menu and
 * input are captured into fields that the page logic uses later.
 */
namespace Belbeno.Oik.Webadmin.Components
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::Telerik.Blazor.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Belbeno.Oik.Webadmin.Models;
    using global::Belbeno.Oik.Webadmin.Resources.Localization;
    using global::Belbeno.Oik.Webadmin.Shared;
    using global::Telerik.Blazor;
    public partial class BackupRestore : OikPage
    {
        /// <summary>
        /// The integer first argument of each builder call is a fixed sequence number. The renderer
        /// uses it to match frames between renders, so each source position keeps its own constant
        /// number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The dialog's visibility is bound both ways to _logVisible. A click on the overlay
            // closes it and writes false back, so page logic and user both control it through that
            // one field.
            __builder.OpenComponent<DialogWindow>(0);
            __builder.AddAttribute(1, "CloseOnOverlayClick", true);
            __builder.AddAttribute(2, "Visible", _logVisible);
            __builder.AddAttribute(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _logVisible = __value, _logVisible)));
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "flex flex-col justify-between font-mono h-[600px] max-h-[600px] w-[900px] max-w-[900px] p-10");
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "mb-4 flex flex-col overflow-y-auto thin-scrollbar");
                // Each entry of _executionLog becomes its own span, read at render time. Lines
                // that handlers append show up on the next render, and the container scrolls when
                // the list outgrows the fixed dialog height.
                foreach (var log in _executionLog)
                {
                    __builder2.OpenElement(9, "span");
                    __builder2.AddContent(10, log);
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();
                __builder2.AddMarkupContent(11, "\n\n    ");
                __builder2.OpenComponent<ButtonPopup>(12);
                __builder2.AddAttribute(13, "class", "self-end");
                // Closing only hides the dialog. _executionLog keeps its entries until a later
                // operation replaces the list.
                __builder2.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _logVisible = false));
                __builder2.AddAttribute(15, "Label", L.Button__Close);
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(16, "\n\n");
            __builder.OpenComponent<TelerikSplitter>(17);
            __builder.AddAttribute(18, "Orientation", SplitterOrientation.Horizontal);
            // Every resize ends in OnSplitterResize, which stores the splitter state in the user
            // context so OnAfterRender can restore it on the next visit.
            __builder.AddAttribute(19, "OnResize", EventCallback.Factory.Create<SplitterResizeEventArgs>(this, OnSplitterResize));
            __builder.AddAttribute(20, "Height", "100%");
            __builder.AddAttribute(21, "SplitterPanes", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<SplitterPane>(22);
                __builder2.AddAttribute(23, "Size", "15%");
                __builder2.AddAttribute(24, "ChildContent", (RenderFragment)((__builder3) => {
                    // The tree list shows _nodes, which hold the root and its direct children at
                    // top level. Double-clicking a row toggles its expansion through
                    // ExpandCollapseTreeItem. Single selection is bound to _selectedNodes, and
                    // each change goes through SelectNode, which also reloads the file grid.
                    __builder3.OpenComponent<TelerikTreeList<MsTreeNodePresentation>>(25);
                    __builder3.AddAttribute(26, "Data", _nodes);
                    __builder3.AddAttribute(27, "OnRowDoubleClick", EventCallback.Factory.Create<TreeListRowClickEventArgs>(this, ExpandCollapseTreeItem));
                    __builder3.AddAttribute(28, "SelectionMode", TreeListSelectionMode.Single);
                    __builder3.AddAttribute(29, "SelectedItems", _selectedNodes);
                    __builder3.AddAttribute(30, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<MsTreeNodePresentation>>(this, SelectNode));
                    __builder3.AddAttribute(31, "Class", "if-tree");
                    __builder3.AddAttribute(32, "TreeListColumns", (RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<TreeListColumn>(33);
                        __builder4.AddAttribute(34, "Title", L.Grid__ColumnHeader_Object);
                        // The column template receives its row as object, so the row is
                        // pattern-matched to MsTreeNodePresentation before any field is read. Rows
                        // of another type render as an empty flex div.
                        __builder4.AddAttribute(35, "Template", (RenderFragment<object>)((context) => (__builder5) => {
                            __builder5.OpenElement(36, "div");
                            __builder5.AddAttribute(37, "class", "flex items-center justify-between");
                            if (context is MsTreeNodePresentation node)
                            {
                                __builder5.OpenElement(38, "div");
                                __builder5.AddAttribute(39, "class", "flex items-center overflow-hidden");
                                __builder5.OpenElement(40, "span");
                                __builder5.AddAttribute(41, "class", "truncate");
                                // The full name also goes into the title attribute, so text cut
                                // off by the truncate class can still be read as a tooltip.
                                __builder5.AddAttribute(42, "title", node.FullName);
                                __builder5.AddContent(43, node.FullName);
                                __builder5.CloseElement();
                                __builder5.CloseElement();
                                // Nodes of Unknown type get no menu button. GetNodeMenuItems would
                                // also give them no entries.
                                if (node.Type != MsNodeType.Unknown)
                                {
                                    __builder5.OpenComponent<ButtonFlatMenu>(44);
                                    // The lambda captures this row's node, so the shared context
                                    // menu is filled for the node whose button was clicked, at the
                                    // button's screen position.
                                    __builder5.AddAttribute(45, "OnMenuClick", EventCallback.Factory.Create<ButtonFlatMenuClickedArgs>(this, async (args) =>
                                        {
                                            await OnNodeMenuClick(node, args);
                                        }
                                    ));
                                    __builder5.CloseComponent();
                                }
                            }
                            __builder5.CloseElement();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    // The captured tree reference lets ExpandCollapseTreeItem read and replace the
                    // tree's expanded-items state.
                    __builder3.AddComponentReferenceCapture(46, __value => _treeRef = (TelerikTreeList<MsTreeNodePresentation>)__value);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(47, "\n\n    ");
                __builder2.OpenComponent<SplitterPane>(48);
                __builder2.AddAttribute(49, "ChildContent", (RenderFragment)((__builder3) => {
                    // The grid is built through the TypeInference helper, which takes its item
                    // type from _selectedNodeFiles. It binds the data, turns on the filter-menu
                    // mode and passes in the column definitions below.
                    global::__Blazor.Belbeno.Oik.Webadmin.Components.BackupRestore.TypeInference.CreateTelerikGrid_0(__builder3, 50, 51, _selectedNodeFiles, 52, GridFilterMode.FilterMenu, 53, (__builder4) => {
                        __builder4.OpenComponent<GridColumn>(54);
                        // The type column is bound to TypeString, with filtering turned off. Its
                        // template shows the same value inside a flex wrapper.
                        __builder4.AddAttribute(55, "Field", "TypeString");
                        __builder4.AddAttribute(56, "Title", "Тип");
                        __builder4.AddAttribute(57, "Filterable", false);
                        __builder4.AddAttribute(58, "Template", (RenderFragment<object>)((context) => (__builder5) => {
                            if (context is BackupFilePresentation file)
                            {
                                __builder5.OpenElement(59, "div");
                                __builder5.AddAttribute(60, "class", "flex items-center");
                                __builder5.OpenElement(61, "span");
                                __builder5.AddContent(62, file.TypeString);
                                __builder5.CloseElement();
                                __builder5.CloseElement();
                            }
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(63, "\n\n          ");
                        __builder4.OpenComponent<GridColumn>(64);
                        // The size column shows HumanReadableSize as text and cannot be filtered.
                        __builder4.AddAttribute(65, "Field", "HumanReadableSize");
                        __builder4.AddAttribute(66, "Title", L.Grid__ColumnHeader_Size);
                        __builder4.AddAttribute(67, "Filterable", false);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(68, "\n\n          ");
                        __builder4.OpenComponent<GridColumn>(69);
                        // CreationTime is the only filterable column. Its filter menu is the
                        // custom generic filter typed to DateTime and pointed at the same field
                        // name.
                        __builder4.AddAttribute(70, "Field", "CreationTime");
                        __builder4.AddAttribute(71, "Title", L.Grid__ColumnHeader_CreationTime);
                        __builder4.AddAttribute(72, "Filterable", true);
                        __builder4.AddAttribute(73, "FilterMenuTemplate", (RenderFragment<FilterMenuTemplateContext>)((context) => (__builder5) => {
                            __builder5.OpenComponent<Belbeno.Oik.Webadmin.Components.CustomColumnGenericFilter<System.DateTime>>(74);
                            __builder5.AddAttribute(75, "Context", context);
                            __builder5.AddAttribute(76, "ColumnName", "CreationTime");
                            __builder5.CloseComponent();
                        }
                        ));
                        // The cell text comes from GetTimestampString, so AutoBackup files show
                        // only the date while other files show date and time, even though the
                        // filter works on the full DateTime.
                        __builder4.AddAttribute(77, "Template", (RenderFragment<object>)((context) => (__builder5) => {
                            if (context is BackupFilePresentation file)
                            {
                                __builder5.OpenElement(78, "span");
                                __builder5.AddContent(79, GetTimestampString(file));
                                __builder5.CloseElement();
                            }
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(80, "\n\n\n          ");
                        // This column has no field and no title. It holds one menu button per
                        // file, and the lambda captures that row's file for OnBackupMenuClick.
                        __builder4.OpenComponent<GridColumn>(81);
                        __builder4.AddAttribute(82, "Filterable", false);
                        __builder4.AddAttribute(83, "Template", (RenderFragment<object>)((context) => (__builder5) => {
                            __builder5.OpenElement(84, "div");
                            __builder5.AddAttribute(85, "class", "flex items-center");
                            if (context is BackupFilePresentation file)
                            {
                                __builder5.OpenComponent<ButtonFlatMenu>(86);
                                __builder5.AddAttribute(87, "OnMenuClick", EventCallback.Factory.Create<ButtonFlatMenuClickedArgs>(this, async (args) =>
                                    {
                                        await OnBackupMenuClick(file, args);
                                    }
                                ));
                                __builder5.CloseComponent();
                            }
                            __builder5.CloseElement();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    );
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            // The splitter reference is read when saving its state on resize and when restoring
            // the saved state after the first render.
            __builder.AddComponentReferenceCapture(88, __value => _splitterRef = (TelerikSplitter)__value);
            __builder.CloseComponent();
            __builder.AddMarkupContent(89, "\n\n");
            // One context menu serves both tree and file rows. Its TextField and ChildrenField
            // names must match the Text and Children properties of ContextMenuItem, and each click
            // is sent to OnMenuItemClickHandler.
            global::__Blazor.Belbeno.Oik.Webadmin.Components.BackupRestore.TypeInference.CreateTelerikContextMenu_1(__builder, 90, 91, _menuItems, 92, "Text", 93, "Children", 94, EventCallback.Factory.Create<ContextMenuItem>(this, itm => OnMenuItemClickHandler(itm)), 95, __value => _menuRef = __value);
            __builder.AddMarkupContent(96, "\n\n");
            // The file input is hidden and is opened only by a scripted click. Its accept list
            // comes from _uploadAcceptedFiles, each chosen file goes to OnUpload, and the captured
            // reference supplies the element to click.
            __builder.OpenComponent<InputFile>(97);
            __builder.AddAttribute(98, "class", "hidden");
            __builder.AddAttribute(99, "accept", _uploadAcceptedFiles);
            __builder.AddAttribute(100, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnUpload));
            __builder.AddComponentReferenceCapture(101, __value => _inputFileRef = (InputFile)__value);
            __builder.CloseComponent();
        }
    }
}
namespace __Blazor.Belbeno.Oik.Webadmin.Components.BackupRestore
{
    /// <summary>
    /// These helpers open a generic component whose item type comes from the type of the data
    /// argument. That lets the markup use the grid and context menu without naming the type
    /// parameter.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a TelerikGrid of TItem and sets Data, FilterMode and GridColumns, each under the
        /// sequence number passed alongside it. It then closes the component.
        /// </summary>
        public static void CreateTelerikGrid_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, Telerik.Blazor.GridFilterMode __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<Telerik.Blazor.Components.TelerikGrid<TItem>>(seq);
        __builder.AddAttribute(__seq0, "Data", __arg0);
        __builder.AddAttribute(__seq1, "FilterMode", __arg1);
        __builder.AddAttribute(__seq2, "GridColumns", __arg2);
        __builder.CloseComponent();
        }

        /// <summary>
        /// Opens a TelerikContextMenu of TItem and sets its data, text field, children field and
        /// item-click callback. It then hands the typed component instance to the capture action,
        /// which is how _menuRef gets set.
        /// </summary>
        public static void CreateTelerikContextMenu_1<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, Microsoft.AspNetCore.Components.EventCallback<TItem> __arg3, int __seq4, global::System.Action<Telerik.Blazor.Components.TelerikContextMenu<TItem>> __arg4)
        {
        __builder.OpenComponent<Telerik.Blazor.Components.TelerikContextMenu<TItem>>(seq);
        __builder.AddAttribute(__seq0, "Data", __arg0);
        __builder.AddAttribute(__seq1, "TextField", __arg1);
        __builder.AddAttribute(__seq2, "ChildrenField", __arg2);
        __builder.AddAttribute(__seq3, "OnItemClick", __arg3);
        __builder.AddComponentReferenceCapture(__seq4, __value => __arg4((Telerik.Blazor.Components.TelerikContextMenu<TItem>)__value));
        __builder.CloseComponent();
        }
    }
}
