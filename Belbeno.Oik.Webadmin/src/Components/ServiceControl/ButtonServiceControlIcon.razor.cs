/*
 * Renders a button holding a BelbenoSvgIcon that switches to the variant SelectIcon returns for
 * IconType.Hovered while the pointer is over it. The mouse callbacks flip _isMouseOver. Because
 * they are bound to this component, each one triggers a re-render that reads InnerIcon again.
 * Caller attributes that match no parameter go onto the button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Components.ServiceControl;

public class ButtonServiceControlIcon : ComponentBase
{
    [Parameter, EditorRequired]
    public IBelbenoSvgIcon Icon { get; set; }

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

	private bool _isMouseOver;
	private IBelbenoSvgIcon InnerIcon =>
		_isMouseOver
		? Models.BelbenoSvgIcons.SelectIcon(
			Icon, Models.BelbenoSvgIcons.IconType.Hovered)
		: Icon;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		// These are added after type, so a type among the captured attributes would replace
		// "button".
		builder.AddMultipleAttributes(2, AdditionalAttributes);
		builder.AddAttribute(3, "onmouseover",
			EventCallback.Factory.Create<MouseEventArgs>(this, () => _isMouseOver = true));
		builder.AddAttribute(4, "onmouseout",
			EventCallback.Factory.Create<MouseEventArgs>(this, () => _isMouseOver = false));
		// This class is added after the captured attributes, so it replaces any class among them.
		// ExtraClasses appends the caller's class back, or nothing when none was given.
		builder.AddAttribute(5, "class",
			"flex fill-global-toolbar-svg-fill\n                    hover:fill-global-toolbar-svg-hover-fill\n                    active:fill-global-toolbar-svg-active-fill\n                    disabled:cursor-not-allowed " + ExtraClasses);
		builder.OpenComponent<BelbenoSvgIcon>(6);
		builder.AddComponentParameter(7, "Icon", InnerIcon);
		builder.CloseComponent();
		builder.CloseElement();
	}
}
