/*
 * Drives a small tile that opens the alarms document and blinks while any limit alarm is present.
 * On polling activation it subscribes to the shared blink timer and starts a background loop that
 * asks the API every 5000 ms whether alarms exist. Deactivation unsubscribes and stops the loop.
 * The loop writes HasPresentAlarms, and a change to that flag updates the tooltip. Each blink tick
 * then sets IsAlert from the flag.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.AlarmsWidget
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IAlarmsWidget))]
    [ViewType(typeof(AlarmsWidgetView))]
    public class AlarmsWidgetViewModel : OpenDocumentButton, IAlarmsWidget
    {
        private const string TooltipActive = "Есть активные уставки";
        private const string TooltipInactive = "Нет активных уставок";
        private readonly IOikDataApi _api;
        private readonly IAppTimers _appTimers;
        /// <summary>
        /// A new instance replaces this field on every activation, so each activation starts its
        /// own loop.
        /// </summary>
        private UpdateService _updateService;
        private const int UpdateInterval = 5000;
        private bool _isAlert;
        private bool _hasPresentAlarms;
        
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

        public bool IsAlert
        {
            get => _isAlert;
            set
            {
                if (_isAlert == value) return;
                _isAlert = value;
                NotifyOfPropertyChange(() => IsAlert);
            }
        }

        public bool HasPresentAlarms
        {
            get => _hasPresentAlarms;
            set
            {
                if (_hasPresentAlarms == value) return;
                _hasPresentAlarms = value;
                // The tooltip is switched before the property change is announced, so listeners
                // see both values in step.
                OnHasPresentAlarmsChanged();
                NotifyOfPropertyChange(() => HasPresentAlarms);
            }
        }

        [ImportingConstructor]
        public AlarmsWidgetViewModel(IAppTimers appTimers,
            IOikDataApi api)
        {
            _appTimers = appTimers;
            _api = api;
            OverrideCommandTargets(VarKeys.Alarms);
            Width = 40;
            Height = 40;
            ToolTip = TooltipInactive;
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            _appTimers.BlinkEvent.AddHandler(Blink);
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _appTimers.BlinkEvent.RemoveHandler(Blink);
            _updateService.StopAsync();
        }

        private async Task Update()
        {
            // Only a change in the returned flag has any effect, because the setter ignores equal
            // values.
            HasPresentAlarms = await _api.HasPresentAlarms();
        }
        
        public void OnHasPresentAlarmsChanged()
        {
            ToolTip = HasPresentAlarms
                ? TooltipActive
                : TooltipInactive;
        }

        /// <summary>
        /// With alarms present, IsAlert follows the blink phase: on, off, on gives true, false,
        /// true. Without alarms it is held false, so the tile stops flashing at the next tick.
        /// </summary>
        private void Blink(bool isPhaseOn)
        {
            if (!HasPresentAlarms)
            {
                IsAlert = false;
                return;
            }

            IsAlert = isPhaseOn;
        }

        private class UpdateService : BackgroundService
        {
            private readonly AlarmsWidgetViewModel _owner;

            public UpdateService(AlarmsWidgetViewModel owner)
            {
                _owner = owner;
            }
            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    await _owner.Update();
                    // Cancelling the token ends the delay with an exception from Task.Delay, so
                    // the loop exits mid-wait instead of waiting out the interval.
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }

    }
}
