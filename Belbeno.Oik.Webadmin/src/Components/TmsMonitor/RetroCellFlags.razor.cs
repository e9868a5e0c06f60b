/*
 * Renders one icon for each flag that the base class lists in FlagsToDisplay and that is set in
 * the Flags parameter, in that list's order, each titled through GetTitle and given Tag.Type.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class RetroCellFlags : CellFlagsBase
{
	[Parameter]
	public TmFlags Flags { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "flex space-x-1");
		foreach (var flag in FlagsToDisplay.Where(f => Flags.HasFlag(f)))
		{
			builder.OpenComponent<TmFlagIcon>(2);
			builder.AddComponentParameter(3, "Flag", flag);
			builder.AddComponentParameter(4, "Type", Tag.Type);
			builder.AddComponentParameter(5, "Title", GetTitle(flag));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}
}
