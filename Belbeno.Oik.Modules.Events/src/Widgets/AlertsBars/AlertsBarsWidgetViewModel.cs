/*
 * Shows a tile of four bars, one per event importance from 3 down to 0, that mirror the alerts
 * digest and blink while alerts are unacknowledged. On polling activation it subscribes to the
 * digest provider, paints the current digest at once and hooks the shared blink timer;
 * deactivation undoes both. Digests pushed through DigestChanged are marshalled to the UI thread
 * before UpdateBars refreshes every Bar and the tooltip. Blink ticks reach the bars only while
 * some bar has actual events, and each Bar decides its own glow from its flags.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;
using Belbeno.Oik.Utils;
using System;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsBars
{
    [AppBaseNs.Interfaces.Widget(FactoryId = FactoryIds.AlertsBarsWidget, DocumentType = typeof(IAlertsBarsWidget),
        FactoryName = "4 полоски", GroupId = 13, OrderIx = 9, Glyph = '\uE02B')]
	[ViewType(typeof(AlertsBarsWidgetView))]
    [Export(typeof(IAlertsBarsWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
	public class AlertsBarsWidgetViewModel : OpenDocumentButton, IAlertsBarsWidget
	{
        private readonly IAppTimers _appTimers;
        private readonly IEventsDigestProvider _digestProvider;


        /// <summary>
        /// Whether any bar had actual events after the last UpdateBars; it gates blinking and lets
        /// UpdateBars detect the change to none.
        /// </summary>
        private bool _hasActual = false;


        /// <summary>
        /// Ordered from importance 3 down to 0, the order the view gets them in.
        /// </summary>
        public BindableCollection<Bar> Bars { get; }


        public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterActivation;
		
		public override TileType TileType => TileType.Label;


		[ImportingConstructor]
        public AlertsBarsWidgetViewModel()
        {
            // Timer and digest provider come from the static Infrastructure, so the constructor
            // takes no parameters.
            _appTimers = Infrastructure.AppTimers;
            
            OverrideCommandTargets(VarKeys.Alerts);

            Width = 40;
            Height = 40;

			Bars = new BindableCollection<Bar>
			{
				new Bar(3),
				new Bar(2),
				new Bar(1),
				new Bar(0),
			};

            // May be null; Wire, UnWire and activation all check before use, and activation falls
            // back to EventsDigest.Empty.
            _digestProvider = Infrastructure.TmEventBroker.AlertsDigestProvider;
        }
        

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
            // empty
        }
        
        protected override void OnPollingActivated(bool isFirst)
        {
            Wire();

            // Paints the current state immediately instead of waiting for the next DigestChanged.
            var digest = _digestProvider?.GetDigest() ?? EventsDigest.Empty;
            UpdateBars(digest);

            _appTimers.BlinkEvent.AddHandler(OnBlink);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Reverses activation: the blink handler goes first, then the digest subscription.
            _appTimers.BlinkEvent.RemoveHandler(OnBlink);
            UnWire();
        }
        
        private void Wire()
        {
            if (_digestProvider == null) return;

			_digestProvider.DigestChanged += DigestProviderDigestChanged;
        }

        private void UnWire()
        {
            if (_digestProvider == null) return;

			_digestProvider.DigestChanged -= DigestProviderDigestChanged;
        }
		
        
        private void DigestProviderDigestChanged(object sender, EventArgs<EventsDigest> e)
        {
            // Provider events may arrive off the UI thread, and the bars are bound to the view.
            Execute.BeginOnUIThread(() =>
            {
                UpdateBars(e.Value);
            });
        }
        
        
        private void UpdateBars(EventsDigest digest)
        {
            var hasActual = false;

            // Every bar is updated; hasActual only records whether at least one bar has actual
            // events.
            foreach (var bar in Bars)
            {
                bar.Update(digest);

                if (!hasActual)
                {
                    if (bar.HasActual)
                    {
                        hasActual = true;
                    }
                }
            }

            // When the last actual event goes away, OnBlink stops forwarding ticks, so glows are
            // cleared here or a bar would stay in its last blink phase.
            if (!hasActual && _hasActual)
            {
                Bars.ForEach(b => b.IsGlow = false);
            }

            _hasActual = hasActual;

            // Based on the digest's unacked flags alone: any unacked importance gives the alert
            // text.
            ToolTip = (digest.Unacked != TmEventImportances.None)
                ? "Есть неквитированные тревоги"
                : "Нет неквитированных тревог";
        }


        private void OnBlink(bool isPhaseOn)
        {
            // With nothing actual there is nothing to light, so ticks are ignored.
            if (!_hasActual) return;

            Execute.BeginOnUIThread(() =>
				Bars.ForEach(b => b.OnBlink(isPhaseOn)));
        }


        protected override void ReleaseManagedResources()
        {
            // Dropping the digest subscription on release as well means disposal without
            // deactivation leaves no digest handler; removing a handler that isn't attached does
            // nothing.
            UnWire();
            base.ReleaseManagedResources();
        }
    }

    /// <summary>
    /// Display state of one importance level; its three flags drive the bar's look.
    /// </summary>
    public class Bar : Tin.Core.ModelBase
    {
        public int Importance { get; }

        /// <summary>
        /// Maps the integer level to the flag the digest queries expect.
        /// </summary>
        public TmEventImportances ImportanceAsFlag => TmEvent.ImportanceToFlag(Importance);
		

        private bool _isGlow = false;
        public bool IsGlow
        {
            get => _isGlow;
            set
            {
                if (_isGlow == value) { return; }

                _isGlow = value;
                OnPropertyChanged(nameof(IsGlow));
            }
        }


        private bool _hasActualUnacked = false;
        public bool HasActualUnacked
        {
            get => _hasActualUnacked;
            set
            {
                if (_hasActualUnacked == value) { return; }

                _hasActualUnacked = value;
                OnPropertyChanged(nameof(HasActualUnacked));
            }
        }


        private bool _hasActual = false;
        public bool HasActual
        {
            get => _hasActual;
            set
            {
                if (_hasActual == value) { return; }

                _hasActual = value;
                OnPropertyChanged(nameof(HasActual));
            }
        }

        
        public Bar(int importance)
        {
            Importance = importance;
        }
        

        /// <summary>
        /// Reads both flags for this bar's importance; the glow itself is left to OnBlink.
        /// </summary>
        public void Update(EventsDigest digest)
        {
            var importance = ImportanceAsFlag;

            HasActual = digest.IsActual(importance);
            HasActualUnacked = digest.IsUnacked(importance);
        }
        
        /// <summary>
        /// Unacked events blink with the phase, acknowledged actual events glow steadily, anything
        /// else stays dark; with HasActualUnacked set, phase false gives IsGlow false and the next
        /// true phase lights it.
        /// </summary>
        public void OnBlink(bool isPhaseOn)
        {
            if (HasActualUnacked)
            {
				IsGlow = isPhaseOn;
                return;
            }
            
            if (HasActual)
            {
                IsGlow = true;
                return;
            }
            
            IsGlow = false;
        }
    }
}
