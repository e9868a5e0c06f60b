/*
 * Polls the data API for whether any active APS exist while the widget is active, and shows the
 * result as a tooltip and a blinking alert flag. Activation subscribes to the shared blink event
 * and starts the timer with no delay. Each tick awaits the query and rearms the timer only after
 * the query finishes. Deactivation unsubscribes and stops the timer, and blink phases drive
 * IsAlert only while APS are present.
 */
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.ApsWidget
{
    [Export(typeof(IApsWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewType(typeof(ApsWidgetView))]
    public class ApsWidgetViewModel : OpenDocumentButton, IApsWidget
    {
        private const string   TooltipActive   = "Есть активные АПС";
        private const string   TooltipInactive = "Нет активных АПС";
        private       bool     _isAlert;
        private       bool     _hasPresentAps;
        private const int      UpdateInterval = 5000; // Интервал опроса состояния АПС, мс
        
        private readonly IOikDataApi _api;
        private readonly IAppTimers _appTimers;
        private readonly Timer _updateTimer;
        /// <summary>
        /// Volatile because it is written on activation and deactivation but read in the timer
        /// callback, which runs on a thread-pool thread.
        /// </summary>
        private volatile bool _isPolling;
        
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivate;

        public override Telerik.Windows.Controls.TileType TileType =>
            Telerik.Windows.Controls.TileType.Single;

        public bool IsAlert
        {
            get => _isAlert;
            set
            {
                if (_isAlert == value) return;
                _isAlert = value;
                NotifyOfPropertyChange(nameof(IsAlert));
            }
        }

        public bool HasPresentAps
        {
            get => _hasPresentAps;
            set
            {
                if (_hasPresentAps == value) return;
                _hasPresentAps = value;
                // The tooltip changes before the notification, so listeners reacting to
                // HasPresentAps already see the matching tooltip.
                OnHasPresentApsChanged();
                NotifyOfPropertyChange(nameof(HasPresentAps));
            }
        }

        [ImportingConstructor]
        public ApsWidgetViewModel(IAppTimers appTimers, IOikDataApi api)
        {
            _appTimers = appTimers;
            _api = api;
            OverrideCommandTargets(VarKeys.Aps);
            Width = 40;
            Height = 40;
            ToolTip = TooltipInactive;
            // Created without a schedule, so no query runs until polling is activated.
            _updateTimer = new Timer(UpdateTick);
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            _appTimers.BlinkEvent.AddHandler(Blink);
            _isPolling = true;
            _updateTimer.StartTimer(0);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _appTimers.BlinkEvent.RemoveHandler(Blink);
            _isPolling = false;
            _updateTimer.StopTimer();
        }

        private async void UpdateTick(object state)
        {
            await Update();
            // If polling was deactivated during the await, the timer is not rearmed, so polling
            // stops once the query in flight completes.
            if (_isPolling)
            {
                _updateTimer.StartTimer(UpdateInterval);
            }
        }

        private async Task Update()
        {
            // The setter ignores unchanged values, so repeated identical results raise no UI
            // notifications.
            HasPresentAps = await _api.HasPresentAps(DataApiPreference.FirstAvailable);
        }

        public void OnHasPresentApsChanged()
        {
            ToolTip = HasPresentAps ? 
                TooltipActive : TooltipInactive;
        }

        private void Blink(bool isPhaseOn)
        {
            // With no APS present, the alert is held off on every blink phase.
            if (!HasPresentAps)
            {
                IsAlert = false;
                return;
            }

            // With APS present, the alert follows the blink phase, so it toggles on each blink
            // event.
            IsAlert = isPhaseOn;
        }
    }
}
