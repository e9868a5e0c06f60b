using System.ComponentModel;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace Belbeno.Oik.Webadmin.Components;

public partial class DynamicPropertyGrid : OikComponent
{
    private TelerikGrid<IPropertyGridProperty>? _ref = null;
    private IEnumerable<IPropertyGridProperty> _properties = Enumerable.Empty<IPropertyGridProperty>();

    /// <summary>
    /// Gets or sets a <see cref="IJsInterop"/>
    /// </summary>
    [Inject] public IJsInterop JsInterop { get; set; } = default!;

    /// <summary>
    /// Gets or sets a list with <see cref="IPropertyGridProperty"/>
    /// </summary>
    [Parameter]
    public IEnumerable<IPropertyGridProperty> Properties { get; set; } = Enumerable.Empty<IPropertyGridProperty>();

    /// <summary>
    /// Gets or sets an event callback that gets raised when the <see cref="Properties"/> change.
    /// </summary>
    [Parameter]
    public EventCallback<IEnumerable<IPropertyGridProperty>> PropertiesChanged { get; set; }

    /// <summary>
    /// Gets or sets an event callback that gets raised when the user RMB's on a row
    /// </summary>
    [Parameter]
    public EventCallback<GridRowClickEventArgs> OnRowContextMenu { get; set; }

    /// <summary>
    /// Gets or sets an event callback that gets raised when the user clicks an item in the hamburger menu
    /// </summary>
    [Parameter]
    public EventCallback<DynamicPropertyGridMenuClickArgs> OnMenuClick { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the user can sort the <see cref="Properties"/>
    /// </summary>
    [Parameter]
    public bool UserSort { get; set; }  = true;

    /// <summary>
    /// Gets or sets a value indicating whether the grid should show groups.
    /// </summary>
    [Parameter]
    public bool UserGroups { get; set; }

    /// <summary>
    /// Gets or sets the grid size
    /// </summary>
    [Parameter]
    public string Size { get; set; } = "sm";

    /// <summary>
    /// Gets or sets additional attributes
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }


    protected override async Task OnParametersSetAsync()
    {
        // A copy, so edits reported through PropertiesChanged go out as this list and not the
        // caller's original sequence.
        _properties = new List<IPropertyGridProperty>(Properties);

        // Before the first render there is no grid to read or update state from, so grouping and
        // sorting are only applied on later parameter sets.
        if (_ref is null)
        {
            return;
        }

        var state = _ref.GetState();

        bool stateChanged = false;

        // Descriptors are added to the current state rather than replacing it, and only when a
        // descriptor for the same member is not already present.
        if (UserGroups && !state.GroupDescriptors.Any(g => g.Member == nameof(IPropertyGridProperty.Group)))
        {
            state.GroupDescriptors.Add(new GroupDescriptor
            {
                Member = nameof(IPropertyGridProperty.Group),
                MemberType = typeof(string),
                SortDirection = ListSortDirection.Descending
            });

            stateChanged = true;
        }

        // Sorting by Order runs within each group when both flags are set.
        if (UserSort && !state.SortDescriptors.Any(s => s.Member == nameof(IPropertyGridProperty.Order)))
        {
            state.SortDescriptors.Add(new SortDescriptor
            {
                Member = nameof(IPropertyGridProperty.Order),
                SortDirection = ListSortDirection.Ascending
            });

            stateChanged = true;
            
        }

        // SetStateAsync is skipped when neither flag is set, leaving the user's current grid state
        // untouched.
        if (stateChanged)
        {
            await _ref.SetStateAsync(state);
        }
    }

    /// <summary>
    /// Spellcheck only needs switching off once, after the editors first exist in the DOM.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        await JsInterop.SpellcheckOff();
    }

    private async Task HandleModified()
    {
        // Inform the library's customer that the user has updated the properties.
        await PropertiesChanged.InvokeAsync(_properties);
    }

    /// <summary>
    /// Forwards the click position from the menu button with the row's property, so the handler can
    /// place its own popup.
    /// </summary>
    private async Task HandeMenuClick(ButtonFlatMenuClickedArgs args, IPropertyGridProperty property)
    {
        await OnMenuClick.InvokeAsync(new DynamicPropertyGridMenuClickArgs
        {
            PositionX = args.PositionX,
            PositionY = args.PositionY,
            Property = property
        });
    }
}
