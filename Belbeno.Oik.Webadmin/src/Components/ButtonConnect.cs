/*
 * Renders the localized Connect button and swaps to a hovered icon while the pointer is over it
 * and it is enabled. The mouse handlers toggle _hovered, each EventCallback re-renders the
 * component, and the Icon property chooses between two static icons. Clicks are forwarded to
 * ConnectClicked.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;

namespace Belbeno.Oik.Webadmin.Components;

public class ButtonConnect : ComponentBase
{
	[Parameter]
	public bool Disabled { get; set; } = false;

	[Parameter]
	public EventCallback ConnectClicked { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object> AdditionalAttributes { get; set; }

	/// <summary>
	/// These icons are static, so every instance reuses the same two icon objects.
	/// </summary>
	private static IBelbenoSvgIcon _connectIcon = new Models.BelbenoSvgIcon("Connect");

	private static IBelbenoSvgIcon _connectIconHovered = new Models.BelbenoSvgIcon("ConnectHovered");

	private bool _hovered;


	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		// Only the "class" entry of the captured attributes is used, and it goes on this outer
		// div.
		builder.AddAttribute(1, "class", ExtraClasses);

		builder.OpenElement(2, "button");
		builder.AddAttribute(3, "type", "button");

		builder.AddAttribute(4, "onmouseover",
			EventCallback.Factory.Create<MouseEventArgs>(this, () =>
			{
				_hovered = true;
			}));

		builder.AddAttribute(5, "onmouseout",
			EventCallback.Factory.Create<MouseEventArgs>(this, () =>
			{
				_hovered = false;
			}));

		builder.AddAttribute(6, "onclick",
			EventCallback.Factory.Create<MouseEventArgs>(this, ConnectClicked));

		// Blazor omits a boolean attribute whose value is false, so the button is disabled only
		// when Disabled is true.
		builder.AddAttribute(7, "disabled", Disabled);

		builder.AddAttribute(8, "class", @"w-max h-8 pl-3 pr-4 rounded 
                 text-text-color text-sm
                 bg-button-color
                 hover:bg-button-flat-hover-color
                 focus:outline-none
                 transition duration-300
                 active:bg-button-flat-pressed-color
                 disabled:bg-button-flat-disabled-color
                 disabled:cursor-not-allowed");

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "flex items-center w-full");

		builder.OpenComponent<BelbenoSvgIcon>(11);
		builder.AddAttribute(12, "class", "fill-svg-fill mr-3");
		builder.AddAttribute(13, "Icon", Icon);
		builder.CloseComponent();
		builder.AddMarkupContent(14, "\n      ");
		builder.OpenElement(15, "span");
		builder.AddContent(16, L.Button__Connect);
		builder.CloseElement();

		builder.CloseElement();

		builder.CloseElement();

		builder.CloseElement();
	}

	private string ExtraClasses =>
		AdditionalAttributes?.TryGetValue("class", out var classes) == true
			? classes?.ToString() ?? string.Empty
			: string.Empty;

	/// <summary>
	/// Disabled takes precedence over hover, so a disabled button keeps the plain icon even while
	/// _hovered is true.
	/// </summary>
	private IBelbenoSvgIcon Icon =>
		_hovered && !Disabled ? _connectIconHovered : _connectIcon;
}
