/*
 * Shows the tags of a tree item in a Telerik grid, with a header chosen by the item's runtime
 * type. An RTU gets TmsMonitorRtuHeader with the type tabs, and a custom list gets a
 * MonitorTableHeader showing its title. Any other item, including null, renders nothing, grid
 * included. Loading is left to the parent through OnGridDataRead, which the grid raises on each
 * read. Selection is kept in _selectedItems, passed back to the grid on every render and reported
 * through OnGridSelectionChanged. After the first render a captured grid reference lets the parent
 * call Rebind and SetCurrentPage; ClearSelection resets the selection.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitorTags : ComponentBase
{
    /// <summary>
    /// Fed back to the grid as SelectedItems, so the single selection survives re-renders; it
    /// starts empty.
    /// </summary>
    private IEnumerable<TmTag> _selectedItems = Enumerable.Empty<TmTag>();
    /// <summary>
    /// Stays null until the grid has rendered once and the reference capture below assigns it.
    /// </summary>
    private TelerikGrid<TmTag>? _gridRef;


    [Parameter, EditorRequired]
    public ITmsTreeItem? TreeItem { get; set; }

    [Parameter]
    public TmType SelectedTmType { get; set; }

    [Parameter]
    public EventCallback<TmType> OnTmTypeSelected { get; set; }

    [Parameter]
    public EventCallback<GridReadEventArgs> OnGridDataRead { get; set; }

    [Parameter]
    public EventCallback<IEnumerable<TmTag>> OnGridSelectionChanged { get; set; }

    private static string GridId => "tag-grid";
    /// <summary>
    /// True only for a custom list. It switches both the title and the content of the address
    /// column.
    /// </summary>
    bool IsListProperty => TreeItem is CustomListItem;


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        switch (TreeItem)
        {
            case RtuTreeItem rtu:
                builder.OpenComponent<TmsMonitorRtuHeader>(0);
                builder.AddComponentParameter(1, "Rtu", rtu);
                builder.AddComponentParameter(2, "SelectedTmType", SelectedTmType);
                // Wraps the parent's callback so tab clicks in the RTU header are forwarded upward
                // unchanged.
                builder.AddComponentParameter(3, "OnTmTypeSelected", EventCallback.Factory.Create(this, OnTmTypeSelected));
                builder.CloseComponent();
                break;

            case CustomListItem list:
                builder.OpenComponent<MonitorTableHeader>(4);
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class", "flex justify-end w-full");
                    content.OpenElement(8, "span");
                    content.AddAttribute(9, "class", "self-end mr-2");
                    content.AddContent(10, list.Title);
                    content.CloseElement();
                    content.CloseElement();
                }));
                builder.CloseComponent();
                break;

            // Returning here also skips the grid, so an item of any other kind shows an empty
            // component.
            default:
                return;
        }

        builder.OpenComponent<TelerikGrid<TmTag>>(11);
        builder.AddComponentParameter(12, "Height", "100%");
        builder.AddComponentParameter(13, "PageSize", PageSize);
        builder.AddComponentParameter(14, "Id", GridId);
        builder.AddComponentParameter(15, "Pageable", true);
        builder.AddComponentParameter(16, "Resizable", true);
        builder.AddComponentParameter(17, "SelectionMode", GridSelectionMode.Single);
        builder.AddComponentParameter(53, "SelectedItems", _selectedItems);
        // The items are stored before the parent is notified, so the next render hands the same
        // selection back to the grid.
        builder.AddComponentParameter(18, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<TmTag>>(this, async items =>
        {
            _selectedItems = items;
            await OnGridSelectionChanged.InvokeAsync(items);
        }));
        // The grid does not fetch data itself; the parent's handler must fill the read arguments.
        builder.AddComponentParameter(19, "OnRead", EventCallback.Factory.Create(this, OnGridDataRead));
        builder.AddAttribute(20, "GridColumns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<GridColumn>(21);
            columns.AddComponentParameter(22, "Title", IsListProperty ? L.TmsMonitorTags__Column_Addr : L.TmsMonitorTags__Column_Object);
            columns.AddComponentParameter(23, "Field", "TmAddr");
            columns.AddComponentParameter(24, "Width", "12%");
            columns.AddAttribute(25, "Template", (RenderFragment<object>)(context => cell =>
            {
                if (context is TmTag tag)
                {
                    cell.OpenElement(26, "span");
                    // A list shows the whole TmAddr, while an RTU shows only its Point. The cast
                    // to object gives both branches one type.
                    cell.AddContent(27, IsListProperty ? tag.TmAddr : (object)tag.TmAddr.Point);
                    cell.CloseElement();
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(29);
            columns.AddComponentParameter(30, "Title", L.TmsMonitorTags__Column_Name);
            columns.AddComponentParameter(31, "Field", "Name");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(33);
            // Status gets the status title, Accum gets the load title, and Analog or any other
            // type gets the default title.
            var valueTitle = SelectedTmType switch
            {
                TmType.Status => L.TmsMonitorTags__Column_StatusValue,
                TmType.Accum  => L.TmsMonitorTags__Column_Load,
                _             => L.TmsMonitorTags__Column_DefaultValue
            };
            columns.AddComponentParameter(34, "Title", valueTitle);
            columns.AddComponentParameter(35, "Field", "ValueToDisplay");
            columns.AddComponentParameter(36, "Width", "20%");
            columns.AddAttribute(37, "Template", (RenderFragment<object>)(context => cell =>
            {
                // The cell content is chosen by the row's runtime type, not by SelectedTmType. For
                // a status with Status 1 and ValueToDisplay "X", the cell reads "1 - X". An
                // accumulator shows LoadToDisplay instead of the column's field. Rows of any other
                // type get an empty cell.
                switch (context)
                {
                    case TmStatus status:
                        cell.OpenElement(38, "span");
                        cell.AddContent(39, $"{status.Status} - {status.ValueToDisplay}");
                        cell.CloseElement();
                        break;

                    case TmAnalog analog:
                        cell.OpenElement(40, "span");
                        cell.AddContent(41, analog.ValueToDisplay);
                        cell.CloseElement();
                        break;

                    case TmAccum accum:
                        cell.OpenElement(42, "span");
                        cell.AddContent(43, accum.LoadToDisplay);
                        cell.CloseElement();
                        break;
                }
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(45);
            columns.AddComponentParameter(46, "Title", L.TmsMonitorTags__Column_Flags);
            columns.AddComponentParameter(47, "Field", "FlagsToDisplay");
            columns.AddAttribute(48, "Template", (RenderFragment<object>)(context => cell =>
            {
                if (context is TmTag tag)
                {
                    cell.OpenComponent<TagCellFlags>(49);
                    cell.AddComponentParameter(50, "Tag", tag);
                    cell.AddComponentParameter(51, "HasTmProvider", tag.HasTmProvider);
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();
        }));
        // Runs after the grid is rendered and keeps the instance for Rebind and SetCurrentPage.
        builder.AddComponentReferenceCapture(52, value => _gridRef = (TelerikGrid<TmTag>)value);
        builder.CloseComponent();
    }

    public void Rebind()
    {
        // Does nothing before the first render, while the reference is still null.
        _gridRef?.Rebind();
    }

    public void SetCurrentPage(int page)
    {
        if (_gridRef is null)
            return;

        // Sets the page directly on the grid instance; the call is ignored silently if the grid
        // has not rendered yet.
        _gridRef.CurrentPage = page;

    }

    public void ClearSelection()
    {
        // StateHasChanged makes the next render pass the empty set to the grid.
        // OnGridSelectionChanged is not raised, so the parent is not told about the cleared
        // selection.
        _selectedItems = Enumerable.Empty<TmTag>();
        StateHasChanged();
    }

    /// <summary>
    /// Passed to the grid on every render; it defaults to 10 rows per page.
    /// </summary>
    [Parameter]
    public int PageSize { get; set; } = 10;
}
