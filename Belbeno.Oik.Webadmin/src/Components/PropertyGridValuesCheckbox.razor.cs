/*
 * Maps a checkbox onto two string values chosen by the caller: it is checked when Value equals
 * YesValue, and toggling it reports YesValue or NoValue through ValueChanged.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PropertyGridValuesCheckbox : ComponentBase
{
    [Parameter]
    public string? Value { get; set; } = null;

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public string? NoValue { get; set; } = null;

    [Parameter]
    public string? YesValue { get; set; } = null;

    [Parameter]
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// With the defaults, both Value and YesValue are null, so the box shows as checked.
    /// </summary>
    private bool IsChecked => Value == YesValue;

    /// <summary>
    /// Value is not set here; the parent must pass the new value back before IsChecked changes.
    /// </summary>
    private async Task OnValueChanged(bool newValue) => 
        await ValueChanged.InvokeAsync(newValue ? YesValue : NoValue);
}
