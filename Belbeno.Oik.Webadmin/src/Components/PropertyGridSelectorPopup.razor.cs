/*
 * Code-behind parameters for a generic popup that lists text/value items of type TItem, tracks the
 * selected item, reports a new selection through SelectItem and can open upwards.
 */
using Microsoft.AspNetCore.Components;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PropertyGridSelectorPopup<TItem> : ComponentBase
{
    [Parameter]
    public bool Visible { get; set; } = false;

    [Parameter]
    public List<TextValueItem<TItem>> Items { get; set; } = new();

    [Parameter]
    public TextValueItem<TItem>? SelectedItem { get; set; } = null;

    [Parameter]
    public EventCallback<TextValueItem<TItem>> SelectItem { get; set; }

    [Parameter]
    public bool ShouldOpenUpwards { get; set; } = false;

    /// <summary>
    /// Each component instance gets a fresh Guid when the parent passes no Id.
    /// </summary>
    [Parameter]
    public Guid Id { get; set; } = Guid.NewGuid();
}
