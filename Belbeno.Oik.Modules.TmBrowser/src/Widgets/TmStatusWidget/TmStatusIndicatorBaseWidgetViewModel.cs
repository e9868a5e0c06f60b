/*
 * Base for indicator-style status widgets. It binds TmStatusIndicatorWidgetSettings as the
 * in-place editable configuration and keeps the base view state in step with it, both on first
 * initialization and whenever the settings instance is replaced.
 */
using MefNs = System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public abstract class TmStatusIndicatorBaseWidgetViewModel : TmStatusBaseWidgetViewModel
    {
        #region Размещение и инициализация

        [MefNs.ImportingConstructor]
        protected TmStatusIndicatorBaseWidgetViewModel(
            IInfrastructure infr, 
            IOikDataApi api, 
            ITmTelecontrolService tmTelecontrolService) 
            : base(infr, api, tmTelecontrolService)
        {
            // When an edited settings object replaces the current one, it becomes Config before
            // the derived properties are recomputed, because UpdateConfigProperties reads Config.
            AddConfigurationProvider<TmStatusIndicatorWidgetSettings>(DataObjectEditMethod.InPlace)
                .SetOnReplaceInstance(delegate (IConfigurationProvider p, TmStatusIndicatorWidgetSettings config, object payload)
                {
                    Config = config;
                    UpdateConfigProperties();
                });
        }

        protected override void OnInitialize()
        {
            Config = TryGetConfiguration<TmStatusIndicatorWidgetSettings>();
            UpdateConfigProperties();
        }

        #endregion
    }
}
