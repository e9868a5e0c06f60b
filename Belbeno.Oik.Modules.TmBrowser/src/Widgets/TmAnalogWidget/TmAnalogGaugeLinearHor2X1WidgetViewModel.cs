/*
 * Registers the horizontal 2x1 linear gauge as a double-tile widget with a new instance per use;
 * polling, configuration and click handling come from the gauge base.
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
		FactoryId = FactoryIds.TmAnalogGaugeLinearHor2X1Widget,
		OrderIx = 35,
		FactoryName = "ТИ шкала гор. 2x1",
		DocumentType = typeof(ITmAnalogGaugeLinearHor2X1Widget))]
	[ViewType(typeof(TmAnalogGaugeLinearHor2X1WidgetView))]
	[Export(typeof(ITmAnalogGaugeLinearHor2X1Widget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeLinearHor2X1WidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeLinearHor2X1Widget
	{
		public override TileType TileType => TileType.Double;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeLinearHor2X1WidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// Double width: 80 wide across two columns of 40 each, and 40 high in one row.
			Width = 80.0;
			Height = 40.0;
			ColSpan = 2;
		}
		#endregion
	}
}
