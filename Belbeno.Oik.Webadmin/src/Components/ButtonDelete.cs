/*
 * Renders the localized Delete button, whose trash icon follows the pointer through default,
 * hovered and pressed states. Each mouse handler sets _iconType, the EventCallback re-renders the
 * component, and InnerIcon asks BelbenoSvgIcons.SelectIcon for the matching trash variant.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace Belbeno.Oik.Webadmin.Components;

public class ButtonDelete : ComponentBase
{
	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object> AdditionalAttributes { get; set; }

	private BelbenoSvgIcons.IconType _iconType;


	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");

		// Pressing and releasing over the button goes Hovered, then Clicked, then Hovered again.
		// Pressing and then moving out ends at Default, because mouseout resets the state.
		builder.AddAttribute(2, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this,
			() =>
			{
				_iconType = BelbenoSvgIcons.IconType.Clicked;
			}));

		builder.AddAttribute(3, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this,
			() =>
			{
				_iconType = BelbenoSvgIcons.IconType.Hovered;
			}));

		builder.AddAttribute(4, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this,
			() =>
			{
				_iconType = BelbenoSvgIcons.IconType.Default;
			}));

		builder.AddAttribute(5, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this,
			() =>
			{
				_iconType = BelbenoSvgIcons.IconType.Hovered;
			}));

		// The caller's attributes are splatted before class, so a caller's class alone would be
		// replaced. ExtraClasses appends it to the fixed list instead.
		builder.AddMultipleAttributes(16, AdditionalAttributes);

		builder.AddAttribute(6, "class", @"h-8 pt-2 rounded
               flex peer
               bg-button-color
               leading-4
               hover:bg-button-flat-hover-color
               focus:outline-none
               transition duration-500
               active:bg-button-flat-pressed-color
               disabled:bg-button-flat-disabled-color
               disabled:cursor-not-allowed " + ExtraClasses);

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "px-3 flex justify-center");
		builder.OpenComponent<BelbenoSvgIcon>(9);
		builder.AddAttribute(10, "class", "fill-svg-fill");
		builder.AddAttribute(11, "Icon", InnerIcon);
		builder.CloseComponent();
		builder.CloseElement();

		builder.AddMarkupContent(12, "\n    \n    ");
		builder.OpenElement(13, "span");
		builder.AddAttribute(14, "class", "max-h-4 mr-4");
		builder.AddContent(15, L.Button__Delete);
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// Default uses the plain Trash icon, while Hovered and Clicked ask SelectIcon for their
	/// variants.
	/// </summary>
	private IBelbenoSvgIcon InnerIcon => 
		_iconType switch 
		{
			BelbenoSvgIcons.IconType.Default => BelbenoSvgIcons.Trash,
			_ => BelbenoSvgIcons.SelectIcon(BelbenoSvgIcons.Trash, _iconType)
		};

	/// <summary>
	/// A missing or null class entry yields an empty string, so nothing extra is appended.
	/// </summary>
	private string ExtraClasses =>
		AdditionalAttributes?.TryGetValue("class", out var classes) == true
			? classes?.ToString() ?? string.Empty
			: string.Empty;
}
