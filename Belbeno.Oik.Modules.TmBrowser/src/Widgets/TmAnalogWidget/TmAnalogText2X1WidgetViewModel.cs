/*
 * Registers the 2x1 text widget for an analog value as a double tile with a new instance per use;
 * it builds on TmAnalogTextBaseWidgetViewModel rather than on the gauge base.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	[Widget(GroupId = 11,
		FactoryId = FactoryIds.TmAnalogText2X1Widget,
		OrderIx = 30,
		FactoryName = "ТИ 2x1",
		DocumentType = typeof(ITmAnalogText2X1Widget))]
	[ViewType(typeof(TmAnalogText2X1WidgetView))]
	[Export(typeof(ITmAnalogText2X1Widget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogText2X1WidgetViewModel : TmAnalogTextBaseWidgetViewModel, ITmAnalogText2X1Widget
	{
		public override TileType TileType => TileType.Double;

		#region ctor
		[ImportingConstructor]
		public TmAnalogText2X1WidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// 80 by 40 over two columns, the same footprint as the 2x1 gauges.
			Width = 80.0;
			Height = 40.0;
			ColSpan = 2;
		}
		#endregion
	}
}
