/*
 * Provides a fixed-size widget tile that draws a sparkline for one Pa-type telemetry point through
 * SparklineScreenEx, but only when the server reports micro-series support. Without that support
 * SparklineScreen stays null, the tooltip says so, and the methods below return early. Accepting a
 * new point sets TargetDocId and loads the screen's parameters. Activating polling starts a
 * background loop that refreshes the points and tooltip until deactivation stops it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;


namespace Belbeno.Oik.Modules.Chart.Widgets.Sparkline
{
    [Widget(
        FactoryId = FactoryIds.SparklineWidget,
        DocumentType = typeof(ISparklineWidget),
        FactoryName = "Спарклайн",
        GroupId = 12,
        OrderIx = 3,
        Glyph = '\uE501')]
    [ViewType(typeof(SparklineWidgetView))]
    [Export(typeof(ISparklineWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class SparklineWidgetViewModel : OpenDocumentButton, ISparklineWidget
    {
        private const int UpdateInterval = 2000;
        private UpdateService? _updateService;

        public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.AcceptNonNullKeyValue;

        public override KeyInputMethod DocIdInputMethod => KeyInputMethod.TmPoint;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.Deep;

        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

        /// <summary>
        /// Assigned only in the constructor and only when micro series are enabled; every
        /// dereference below is guarded by AreMicroSeriesEnabled.
        /// </summary>
        public SparklineScreenEx SparklineScreen { get; }

        public bool AreMicroSeriesEnabled { get; }

        [ImportingConstructor]
        public SparklineWidgetViewModel(IOikDataApi api, IInfrastructure infr)
        {
            AreMicroSeriesEnabled = infr.TmServerFeatures.AreMicroSeriesEnabled;
            OverrideCommandTargets(VarKeys.SimpleGraph, null);

            Width = 40;
            Height = 40;

            if(AreMicroSeriesEnabled) SparklineScreen = new SparklineScreenEx(api);
            else ToolTip = "Микросерии не поддерживаются сервером";
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            if (!AreMicroSeriesEnabled) return;

            // Each activation creates a fresh service, and StartAsync is not awaited, so
            // activation returns without waiting for the first refresh.
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            if (!AreMicroSeriesEnabled) return;

            // Relies on OnPollingActivated having run first to create _updateService; the stop
            // call is not awaited.
            _updateService!.StopAsync();
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
        {
            // Only a non-null key that resolves to a Pa-type address is accepted. TargetDocId is
            // set before the parameter load is awaited, and rejected keys return false without
            // touching it.
            if (!VarKey.IsNull(newId) && newId.TryAsTma(out var tma) && tma.Type == TmaType.Pa)
            {
                TargetDocId = newId;
                if (AreMicroSeriesEnabled)
                {
                    await SparklineScreen.UpdateParameters(tma);
                    ToolTip = SparklineScreen.ToolTip;
                }
                return true;
            }

            return false;
        }

        private async Task Update()
        {
            if (!AreMicroSeriesEnabled) return;
            await SparklineScreen.UpdatePoints();
            ToolTip = SparklineScreen.ToolTip;
        }

        private class UpdateService : BackgroundService
        {
            private readonly SparklineWidgetViewModel _owner;
            public UpdateService(SparklineWidgetViewModel owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// The loop checks cancellation before each refresh and then waits UpdateInterval, so
            /// the period is 2000 ms plus the refresh time. A stop during the wait ends the loop
            /// through the cancelled delay.
            /// </summary>
            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    await _owner.Update();
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }
    }
}
