/*
 * Renders analog retro records in a paged grid of ten rows per page, with time, value, code and
 * flags columns. The value and flag cells use the TmAnalog parameter, so it must be set whenever
 * rows are present.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitorRetroAnalogTable : ComponentBase
{
	[Parameter]
	public TmAnalog? TmAnalog { get; set; }

	[Parameter]
	public IEnumerable<ITmAnalogRetro> TmAnalogRetros { get; set; } = Enumerable.Empty<ITmAnalogRetro>();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikGrid<ITmAnalogRetro>>(0);
		builder.AddComponentParameter(1, "Data", TmAnalogRetros);
		builder.AddComponentParameter(2, "Pageable", true);
		builder.AddComponentParameter(3, "PageSize", 10);
		builder.AddAttribute(4, "GridColumns", (RenderFragment)(columns =>
		{
			columns.OpenComponent<GridColumn>(5);
			columns.AddComponentParameter(6, "Title", L.Journals__Column_DateTime);
			columns.AddComponentParameter(7, "Field", "Time");
			columns.CloseComponent();

			columns.OpenComponent<GridColumn>(8);
			columns.AddComponentParameter(9, "Title", L.TmsMonitorTags__Column_DefaultValue);
			columns.AddComponentParameter(10, "Field", "Value");
			columns.AddAttribute(11, "Template", (RenderFragment<object>)(context => cell =>
			{
				// The value is formatted with TmAnalog.Precision zeros after the point. For
				// example, Precision 2 gives the format "0.00", which shows 3.14159 as "3.14",
				// followed by a space and TmAnalog.Unit.
				var value = (context as TmAnalogRetro)!.Value;
				cell.OpenElement(12, "span");
				cell.AddContent(13, value.ToString("0." + new string('0', TmAnalog!.Precision)) + " " + TmAnalog.Unit);
				cell.CloseElement();
			}));
			columns.CloseComponent();

			columns.OpenComponent<GridColumn>(14);
			columns.AddComponentParameter(15, "Title", L.TmsMonitorTags__Column_Code);
			columns.AddComponentParameter(16, "Field", "Code");
			columns.CloseComponent();

			columns.OpenComponent<GridColumn>(17);
			columns.AddComponentParameter(18, "Title", L.TmsMonitorTags__Column_Flags);
			columns.AddComponentParameter(19, "Field", "Flags");
			columns.AddAttribute(20, "Template", (RenderFragment<object>)(context => cell =>
			{
				// Rows that are not TmAnalogRetro leave the flags cell empty. The tag is passed as
				// TmTag so RetroCellFlags can interpret the flags for this analog.
				if (context is TmAnalogRetro retro)
				{
					cell.OpenComponent<RetroCellFlags>(21);
					cell.AddComponentParameter(22, "Tag", (TmTag?)TmAnalog);
					cell.AddComponentParameter(23, "Flags", retro.Flags);
					cell.CloseComponent();
				}
			}));
			columns.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
