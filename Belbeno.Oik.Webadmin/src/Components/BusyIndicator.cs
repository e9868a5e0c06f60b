/*
 * Renders a Loader whose Text is BusyContent, giving callers a busy state with an optional caption
 * that defaults to empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class BusyIndicator : ComponentBase
{
	[Parameter]
	public string BusyContent { get; set; } = string.Empty;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Loader>(0);
		builder.AddAttribute(1, "Text", BusyContent);
		builder.CloseComponent();
	}
}
