/*
 * Renders a clickable tab header with the given title. IsActive switches between the active
 * background and the plain tab background with a hover text colour. Clicks go straight to the
 * Clicked callback, and the component keeps no state of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class RtuTabItem : ComponentBase
{
	[Parameter]
	public string Title { get; set; } = string.Empty;

	[Parameter]
	public bool IsActive { get; set; } = false;

	[Parameter]
	public EventCallback Clicked { get; set; }

	private string Classes
	{
		get
		{
			return IsActive ? "bg-toggle-active-bg" : "bg-tab-bg hover:text-toggle-active-bg";
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "content-center px-5.5 h-full rounded-t cursor-pointer text-center " + Classes);
		builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
		builder.OpenElement(3, "span");
		builder.AddContent(4, Title);
		builder.CloseElement();
		builder.CloseElement();
	}
}
