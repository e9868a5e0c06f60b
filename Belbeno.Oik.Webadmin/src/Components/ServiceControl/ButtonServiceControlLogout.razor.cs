/*
 * Renders the logout button as a ButtonServiceControlIcon with the Logout icon, plus a tooltip to
 * its left showing L.Button__Logout. The caller's class goes on the wrapping div. The other
 * captured attributes, such as event handlers, are forwarded to the inner button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Components.ServiceControl;

public class ButtonServiceControlLogout : ComponentBase
{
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
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "flex relative items-center group " + ExtraClasses);

		builder.OpenComponent<ButtonServiceControlIcon>(2);
		builder.AddMultipleAttributes(3, AdditionalAttributes);
		// Replaces the forwarded class with peer, so the tooltip's peer-hover:visible reacts to
		// hovering the button rather than the whole wrapper.
		builder.AddComponentParameter(4, "class", "peer");
		builder.AddComponentParameter(5, "Icon", BelbenoSvgIcons.Logout);
		builder.CloseComponent();

		builder.AddMarkupContent(6, "\n\n    ");

		builder.OpenElement(7, "div");
		// The tooltip stays collapsed until the peer button is hovered. The translate moves it
		// fully left of the wrapper, and it is hidden when it has no text.
		builder.AddAttribute(8, "class",
			"flex items-center absolute \n                        z-10 h-6 py-[7px] px-3 w-max\n                        rounded bg-tooltip-bg \n                        text-text-color text-[9px]\n                        collapse peer-hover:visible \n                        left-[-8px]\n                        transform translate-x-[-100%]\n                        empty:hidden");
		builder.AddContent(9, L.Button__Logout);
		builder.CloseElement();

		builder.CloseElement();
	}
}
