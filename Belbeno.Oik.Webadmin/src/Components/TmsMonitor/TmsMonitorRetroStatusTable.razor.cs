/*
 * Renders status retro records in a paged grid of ten rows per page, with time, status and flags
 * columns. The status and flag cells use the TmStatus parameter, so it must be set whenever rows
 * are present.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitorRetroStatusTable : ComponentBase
{
	[Parameter]
	public TmStatus? TmStatus { get; set; }

	[Parameter]
	public IEnumerable<TmStatusRetro> TmStatusRetros { get; set; } = Enumerable.Empty<TmStatusRetro>();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikGrid<TmStatusRetro>>(0);
		builder.AddComponentParameter(1, "Data", TmStatusRetros);
		builder.AddComponentParameter(2, "Pageable", true);
		builder.AddComponentParameter(3, "PageSize", 10);
		builder.AddAttribute(4, "GridColumns", (RenderFragment)(columns =>
		{
			columns.OpenComponent<GridColumn>(5);
			columns.AddComponentParameter(6, "Title", L.Journals__Column_DateTime);
			columns.AddComponentParameter(7, "Field", "Time");
			columns.CloseComponent();

			columns.OpenComponent<GridColumn>(8);
			columns.AddComponentParameter(9, "Title", L.TmsMonitorTags__Column_StatusValue);
			columns.AddComponentParameter(10, "Field", "Status");
			columns.AddAttribute(11, "Template", (RenderFragment<object>)(context => cell =>
			{
				var status = (context as TmStatusRetro)!.Status;
				cell.OpenElement(12, "span");
				// Shows the raw number followed by a caption. Status 1 gives "1-" plus CaptionOn,
				// and any other value, such as 0, gives that number plus "-" and CaptionOff.
				cell.AddContent(13, $"{status}-{(status == 1 ? TmStatus!.CaptionOn : TmStatus!.CaptionOff)}");
				cell.CloseElement();
			}));
			columns.CloseComponent();

			columns.OpenComponent<GridColumn>(14);
			columns.AddComponentParameter(15, "Title", L.TmsMonitorTags__Column_Flags);
			columns.AddComponentParameter(16, "Field", "Flags");
			columns.AddAttribute(17, "Template", (RenderFragment<object>)(context => cell =>
			{
				// Rows that are not TmStatusRetro leave the flags cell empty. The tag is passed as
				// TmTag so RetroCellFlags can interpret the flags for this status.
				if (context is TmStatusRetro retro)
				{
					cell.OpenComponent<RetroCellFlags>(18);
					cell.AddComponentParameter(19, "Tag", (TmTag?)TmStatus);
					cell.AddComponentParameter(20, "Flags", retro.Flags);
					cell.CloseComponent();
				}
			}));
			columns.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
