/*
 * Registers the vertical 1x1 linear gauge as a single-tile widget with a new instance per use;
 * only its view sets it apart from the horizontal 1x1 gauge.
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
		FactoryId = FactoryIds.TmAnalogGaugeLinearVert1X1Widget,
		OrderIx = 36,
		FactoryName = "ТИ шкала верт. 1x1",
		DocumentType = typeof(ITmAnalogGaugeLinearVert1X1Widget))]
	[ViewType(typeof(TmAnalogGaugeLinearVert1X1WidgetView))]
	[Export(typeof(ITmAnalogGaugeLinearVert1X1Widget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeLinearVert1X1WidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeLinearVert1X1Widget
	{
		public override TileType TileType => TileType.Single;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeLinearVert1X1WidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// Same 40 by 40 single-cell size as the other 1x1 widgets, so no span is set.
			Width = 40.0;
			Height = 40.0;
		}
		#endregion
	}
}
