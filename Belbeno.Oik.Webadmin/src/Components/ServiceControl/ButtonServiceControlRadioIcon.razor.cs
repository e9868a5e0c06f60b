/*
 * Renders a toggle-style ButtonServiceControlIcon. When IsSelected is true, the toggle fill
 * classes come before the caller's classes and the button is disabled, so a selected choice cannot
 * be clicked again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Components.ServiceControl;

public class ButtonServiceControlRadioIcon : ComponentBase
{
    [Parameter, EditorRequired]
    public IBelbenoSvgIcon Icon { get; set; }

    [Parameter, EditorRequired]
    public bool IsSelected { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] 
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

	private string ExtraClasses
	{
        get
        {
			if (AdditionalAttributes?.TryGetValue("class", out var ac) == true)
                return ac.ToString() ?? string.Empty;
            return string.Empty;
        }
    }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		var classes = IsSelected
			? "fill-global-toolbar-svg-toggle-fill hover:fill-global-toolbar-svg-toggle-fill active:fill-global-toolbar-svg-toggle-fill " + ExtraClasses
			: ExtraClasses;

		builder.OpenComponent<ButtonServiceControlIcon>(0);
		builder.AddMultipleAttributes(1, AdditionalAttributes);
		builder.AddComponentParameter(2, "class", classes);
		// This reaches the button element as a captured attribute. Blazor omits the attribute when
		// the value is false, so IsSelected false with Disabled false gives an enabled button.
		builder.AddComponentParameter(3, "disabled", IsSelected || Disabled);
		builder.AddComponentParameter(4, "Icon", Icon);
		builder.CloseComponent();
	}
}
