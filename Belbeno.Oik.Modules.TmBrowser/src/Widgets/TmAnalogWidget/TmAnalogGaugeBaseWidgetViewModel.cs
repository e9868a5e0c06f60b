/*
 * Shared base for the gauge widgets. It reads TmAnalogMinMaxWidgetSettings into Config and reruns
 * UpdateConfigProperties at initialization and whenever the settings instance is replaced, so the
 * click action tracks the current settings.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	public abstract class TmAnalogGaugeBaseWidgetViewModel : TmAnalogBaseWidgetViewModel
	{
		[ImportingConstructor]
		protected TmAnalogGaugeBaseWidgetViewModel(IOikDataApi api)
			: base(api)
		{
			AddConfigurationProvider<TmAnalogMinMaxWidgetSettings>()
				.SetOnReplaceInstance((p, config, payload) =>
				{
					Config = config;
					UpdateConfigProperties();
				});
		}

		protected override void OnInitialize()
		{
			Config = TryGetConfiguration<TmAnalogMinMaxWidgetSettings>();
			UpdateConfigProperties();
		}
	}
}
