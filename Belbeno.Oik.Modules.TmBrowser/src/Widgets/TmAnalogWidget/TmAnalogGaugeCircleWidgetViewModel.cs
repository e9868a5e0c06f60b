/*
 * Registers the circular gauge as a widget through the Widget, ViewType and Export attributes,
 * with a new instance per use, and shows it as a quadruple tile; data and clicks come from the
 * gauge base.
 */
using System.ComponentModel.Composition;
using System.Windows.Markup;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	[Widget(GroupId = 11,
		FactoryId = FactoryIds.TmAnalogGaugeCircleWidget,
		OrderIx = 38,
		FactoryName = "ТИ круг",
		DocumentType = typeof(ITmAnalogGaugeCircleWidget))]
	[ViewType(typeof(TmAnalogGaugeCircleWidgetView))]
	[Export(typeof(ITmAnalogGaugeCircleWidget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeCircleWidgetViewModel : TmAnalogGaugeBaseWidgetViewModel, ITmAnalogGaugeCircleWidget
	{
		public override TileType TileType => TileType.Quadruple;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeCircleWidgetViewModel(IOikDataApi api)
			: base(api)
		{
			// The widget is 80 by 80 over two columns and two rows, which is 40 units per grid
			// cell in each direction, as in the 1x1 widgets.
			Width = 80.0;
			Height = 80.0;
			ColSpan = 2;
			RowSpan = 2;
		}
		#endregion
	}
}
