/*
 * Registers the quadrant gauge as a single-tile widget with a new instance per use and its own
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
		FactoryId = FactoryIds.TmAnalogGaugeQuadrantWidget,
		OrderIx = 41,
		FactoryName = "ТИ квадрант",
		DocumentType = typeof(ITmAnalogGaugeQuadrantWidget))]
	[ViewType(typeof(TmAnalogGaugeQuadrantWidgetView))]
	[Export(typeof(ITmAnalogGaugeQuadrantWidget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeQuadrantWidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeQuadrantWidget
	{
		public override TileType TileType => TileType.Single;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeQuadrantWidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// One 40 by 40 cell, so no column or row span is set.
			Width = 40.0;
			Height = 40.0;
		}
		#endregion
	}
}
