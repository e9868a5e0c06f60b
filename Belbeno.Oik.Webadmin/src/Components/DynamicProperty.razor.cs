/*
 * Renders a property-grid editor through DynamicComponent, taking the component type and its
 * parameters from the given property. Every parameter update re-registers a callback on the
 * property. When the value changes, that callback raises PropertyChanged with the property first
 * and then Modified.
 */
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Webadmin.Components;

public class DynamicProperty : ComponentBase
{
    [Parameter] public IPropertyGridProperty Property { get; set; } = default!;
    [Parameter] public EventCallback<IPropertyGridProperty> PropertyChanged { get; set; }
    [Parameter] public EventCallback Modified { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DynamicComponent>(0);
        builder.AddComponentParameter(1, "Type", Property.ComponentType);
        // The cast gives DynamicComponent the dictionary type its Parameters expects.
        builder.AddComponentParameter(2, "Parameters", (IDictionary<string, object>)Property.ComponentParameters);
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so a newly supplied Property also gets the callback.
        Property.SetCallback(OnValueChange);
    }

    private async Task OnValueChange()
    {
        // Awaited in sequence, so Modified fires only after the PropertyChanged handler has
        // finished.
        await PropertyChanged.InvokeAsync(Property);
        await Modified.InvokeAsync();
    }
}
