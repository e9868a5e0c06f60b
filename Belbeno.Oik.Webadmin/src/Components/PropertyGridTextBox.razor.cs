/*
 * Text box with two-way binding of a string Value, plus flags for enabled state and password
 * input; unmatched attributes are captured for the markup.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PropertyGridTextBox : ComponentBase
{
    [Parameter]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public bool IsPasswordInput { get; set; } = false;

    [Parameter(CaptureUnmatchedValues = true)] 
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Takes the caller's class attribute from the captured attributes, or empty when no attributes
    /// were passed, there is no class key or its ToString returns null.
    /// </summary>
    private string ExtraClasses =>
        AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out object? value)
            ? value.ToString() ?? string.Empty
            : string.Empty;

    private async Task OnValueChanged(ChangeEventArgs e)
    {
        // A null event value becomes empty, so Value never becomes null; the local copy is updated
        // before the parent is notified.
        Value = e.Value?.ToString() ?? string.Empty;
        await ValueChanged.InvokeAsync(Value);
    }
}
