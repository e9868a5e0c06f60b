/*
 * Renders a square icon button with a hover tooltip and switches the icon to a state variant while
 * the pointer is over the wrapper. Mouse events on the wrapper div set _iconType, the
 * EventCallback re-renders the component, and InnerIcon maps that state to an icon through
 * BelbenoSvgIcons.SelectIcon.
 */
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Components;

public class ButtonAnimatedIcon : ComponentBase
{
	[Parameter]
	[EditorRequired]
	public IBelbenoSvgIcon Icon { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object> AdditionalAttributes { get; set; }

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	private BelbenoSvgIcons.IconType _iconType;


	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		// A caller's class goes onto this wrapper through ExtraClasses. The button below keeps its
		// fixed class list, because its class attribute is added after the splatted attributes and
		// the later value wins.
		builder.AddAttribute(1, "class", "flex relative items-center group " + ExtraClasses);

		builder.AddAttribute(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(
			this, () =>
			{
				_iconType = BelbenoSvgIcons.IconType.Hovered;
			}));

		builder.AddAttribute(3, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(
			this, () =>
			{
				_iconType = BelbenoSvgIcons.IconType.Default;
			}));

		builder.OpenElement(4, "button");
		builder.AddAttribute(5, "type", "button");
		builder.AddMultipleAttributes(6, AdditionalAttributes);
		builder.AddAttribute(7, "class", @"w-8 h-8 rounded
                   flex justify-center items-center peer
                   bg-button-color
                   hover:bg-button-flat-hover-color
                   focus:outline-none
                   transition duration-300
                   active:bg-button-flat-pressed-color
                   disabled:bg-button-flat-disabled-color
                   disabled:cursor-not-allowed");

		builder.OpenComponent<BelbenoSvgIcon>(8);
		builder.AddAttribute(9, "class", "fill-svg-fill w-4 h-4");
		builder.AddAttribute(10, "Icon", InnerIcon);
		builder.CloseComponent();
		builder.CloseElement();

		builder.AddMarkupContent(11, "\n\n    ");
		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", @"flex items-center absolute left-11 top-1 h-8 px-3.5 z-10 rounded bg-tooltip-bg 
                collapse group-hover:visible empty:hidden
                text-text-color text-xs");
		// The tooltip is visible only while the wrapper group is hovered, and empty:hidden hides
		// it when ChildContent renders nothing.
		builder.AddContent(14, ChildContent);
		builder.CloseElement();

		builder.CloseElement();
	}

	/// <summary>
	/// This yields an empty string when no attributes were captured, when there is no "class"
	/// entry, or when that entry is null.
	/// </summary>
	private string ExtraClasses =>
		AdditionalAttributes?.TryGetValue("class", out var classes) == true
			? classes?.ToString() ?? string.Empty
			: string.Empty;

	/// <summary>
	/// Default returns Icon unchanged, and any other state, such as Hovered, asks SelectIcon for
	/// the matching variant.
	/// </summary>
	private IBelbenoSvgIcon InnerIcon => 
		_iconType switch 
		{
			BelbenoSvgIcons.IconType.Default => Icon,
			_ => BelbenoSvgIcons.SelectIcon(Icon, _iconType)
		};
}
