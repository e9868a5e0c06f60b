/*
 * Renders one row with a fixed-width title, the current state in bold filling the remaining width,
 * and an optional icon button. The button is left out when HideButton is true; otherwise
 * ButtonTitle becomes its title and its clicks are forwarded to Clicked.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class StateControlRow : ComponentBase
{
	[Parameter, EditorRequired]
	public string Title { get; set; } = string.Empty;

	[Parameter, EditorRequired]
	public string CurrentState { get; set; } = string.Empty;

	[Parameter]
	public IBelbenoSvgIcon? ButtonIcon { get; set; }

	[Parameter]
	public bool HideButton { get; set; } = false;

	[Parameter]
	public string ButtonTitle { get; set; } = string.Empty;

	[Parameter]
	public EventCallback<MouseEventArgs> Clicked { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "min-h-[49px] px-6 flex items-center justify-between");
		builder.OpenElement(2, "span");
		builder.AddAttribute(3, "class", "min-w-[200px] text-text-color");
		builder.AddContent(4, Title);
		builder.CloseElement();
		builder.OpenElement(6, "span");
		builder.AddAttribute(7, "class", "flex-grow text-text-color font-bold");
		builder.AddContent(8, CurrentState);
		builder.CloseElement();
		// ButtonIcon may be null and is passed on as it is; if no Clicked handler is bound, the
		// default callback does nothing when the button is clicked.
		if (!HideButton)
		{
			builder.OpenComponent<ButtonIcon>(9);
			builder.AddComponentParameter(10, "title", ButtonTitle);
			builder.AddComponentParameter(11, "Icon", this.ButtonIcon);
			builder.AddComponentParameter(12, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}
}
