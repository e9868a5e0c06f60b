/*
 * Registers the compass gauge as a quadruple-tile widget. Unlike the other gauges, it derives
 * straight from the analog base and reads TmAnalogWidgetSettings itself. It assigns the settings
 * to Config and reruns UpdateConfigProperties on initialization and on every replacement of the
 * settings instance.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	[Widget(GroupId = 11,
		FactoryId = FactoryIds.TmAnalogGaugeCompassWidget,
		OrderIx = 40,
		FactoryName = "ТИ компас",
		DocumentType = typeof(ITmAnalogGaugeCompassWidget))]
	[ViewType(typeof(TmAnalogGaugeCompassWidgetView))]
	[Export(typeof(ITmAnalogGaugeCompassWidget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class TmAnalogGaugeCompassWidgetViewModel : TmAnalogBaseWidgetViewModel, ITmAnalogGaugeCompassWidget
	{
		/// <summary>
		/// TileType is written in full because only Telerik's GridView namespace is imported here.
		/// </summary>
		public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Quadruple;

		#region ctor
		[ImportingConstructor]
		public TmAnalogGaugeCompassWidgetViewModel(IOikDataApi api)
			: base(api)
		{
			Width = 80.0;
			Height = 80.0;
			ColSpan = 2;
			RowSpan = 2;

			AddConfigurationProvider<TmAnalogWidgetSettings>()
				.SetOnReplaceInstance((p, config, payload) =>
				{
					Config = config;
					UpdateConfigProperties();
				});
		}

		protected override void OnInitialize()
		{
			Config = TryGetConfiguration<TmAnalogWidgetSettings>();
			UpdateConfigProperties();
		}
		#endregion
	}
}
