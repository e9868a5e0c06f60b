/*
 * Registers the semicircle gauge as a double-tile widget with a new instance per use and its own
 * view; polling, configuration and click handling come from the gauge base.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	[Widget(GroupId = 11,
		FactoryId = FactoryIds.TmAnalogGaugeSemicircleWidget,
		OrderIx = 39,
		FactoryName = "ТИ полукруг",
		DocumentType = typeof(ITmAnalogGaugeSemicircleWidget))]
	[ViewType(typeof(TmAnalogGaugeSemicircleWidgetView))]
	[Export(typeof(ITmAnalogGaugeSemicircleWidget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeSemicircleWidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeSemicircleWidget
	{
		public override TileType TileType => TileType.Double;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeSemicircleWidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// 80 wide across two columns and 40 high in one row, the same footprint as the
			// horizontal 2x1 gauge.
			Width = 80.0;
			Height = 40.0;
			ColSpan = 2;
		}
		#endregion
	}
}
