/*
 * Registers the vertical 1x2 linear gauge as a widget with a new instance per use and its own
 * view; polling, configuration and click handling come from the gauge base.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	[Widget(GroupId = 11,
		FactoryId = FactoryIds.TmAnalogGaugeLinearVert1X2Widget,
		OrderIx = 37,
		FactoryName = "ТИ шкала верт. 1x2",
		DocumentType = typeof(ITmAnalogGaugeLinearVert1X2Widget))]
	[ViewType(typeof(TmAnalogGaugeLinearVert1X2WidgetView))]
	[Export(typeof(ITmAnalogGaugeLinearVert1X2Widget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeLinearVert1X2WidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeLinearVert1X2Widget
	{
		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeLinearVert1X2WidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// Twice as tall as wide: 80 high across two rows of 40, in one 40-wide column.
			Width = 40.0;
			Height = 80.0;
			RowSpan = 2;
		}
		#endregion
	}
}
