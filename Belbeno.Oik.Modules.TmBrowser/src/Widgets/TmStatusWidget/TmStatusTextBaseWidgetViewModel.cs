/*
 * Base for text-style status widgets. It attaches TmStatusWidgetSettings as the in-place
 * configuration and pushes each loaded or replaced settings object through Config and
 * UpdateConfigProperties.
 */
using MefNs = System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public abstract class TmStatusTextBaseWidgetViewModel : TmStatusBaseWidgetViewModel
    {
        #region Размещение и инициализация

        [MefNs.ImportingConstructor]
        protected TmStatusTextBaseWidgetViewModel(
            IInfrastructure infr,
            IOikDataApi api,
            ITmTelecontrolService tmTelecontrolService) 
            : base(infr, api, tmTelecontrolService)
        {
            // The replacement callback assigns Config first and then recomputes the caption flags,
            // font size and click targets from it.
            AddConfigurationProvider<TmStatusWidgetSettings>(DataObjectEditMethod.InPlace)
                .SetOnReplaceInstance(delegate (IConfigurationProvider p, TmStatusWidgetSettings config, object payload)
                {
                    Config = config;
                    UpdateConfigProperties();
                });
        }

        protected override void OnInitialize()
        {
            Config = TryGetConfiguration<TmStatusWidgetSettings>();
            UpdateConfigProperties();
        }

        #endregion
    }
}
