/*
 * Keeps a clock tile's displayed time and tooltip current, honouring an optional fixed UTC offset
 * taken from stored settings. Settings reach Config at initialization and whenever the
 * configuration instance is replaced. Each time, UpdateConfigProperties recomputes the derived
 * time-zone properties that Update reads. While polling is active, Update runs on every shared
 * clock tick and, through the replace callback, right after a settings change.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using TimeSpan = System.TimeSpan;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    public class ClockBaseWidgetViewModel : LightDocument
    {
        private readonly IAppTimers _appTimers;

        public override PollingStartApproach PollingStartApproach
        {
            get { return PollingStartApproach.ByNeed; }
        }

        private ClockWidgetSettings _config;
        public ClockWidgetSettings Config
        {
            get { return _config; }
            set
            {
                if (Equals(_config, value))
                    return;
                _config = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Config)));
            }
        }

        private bool _configHasTimeZone;
        public bool ConfigHasTimeZone
        {
            get { return _configHasTimeZone; }
            set
            {
                if (_configHasTimeZone == value)
                    return;
                _configHasTimeZone = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigHasTimeZone)));
            }
        }

        private TimeSpan _configTimeZoneUtcOffset;
        public TimeSpan ConfigTimeZoneUtcOffset
        {
            get { return _configTimeZoneUtcOffset; }
            set
            {
                if (TimeSpan.Equals(_configTimeZoneUtcOffset, value))
                    return;
                _configTimeZoneUtcOffset = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigTimeZoneUtcOffset)));
            }
        }

        private DateTime _currentTime;
        public DateTime CurrentTime
        {
            get { return _currentTime; }
            set
            {
                if (DateTime.Equals(_currentTime, value))
                    return;
                _currentTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentTime)));
            }
        }


        [ImportingConstructor]
        public ClockBaseWidgetViewModel(IAppTimers appTimers)
        {
            _appTimers = appTimers;
            // After a settings replacement, Update runs at once so the tile shows the new zone and
            // caption without waiting for the next tick. UpdateConfigProperties must run before
            // it, because Update reads the derived properties rather than Config.
            AddConfigurationProvider<ClockWidgetSettings>(DataObjectEditMethod.FromStore)
                .SetOnReplaceInstance((p, config, payload) =>
                {
                    Config = config;
                    UpdateConfigProperties();
                    Update();
                });
        }



        protected override void OnInitialize()
        {
            // A null result is tolerated: UpdateConfigProperties and Update treat it like a
            // missing time zone, so local time is shown with no caption. Update is not called
            // here, so CurrentTime keeps its default until the first tick or the first
            // replacement.
            Config = TryGetConfiguration<ClockWidgetSettings>();
            UpdateConfigProperties();
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Every activation adds one more subscription, so it must stay balanced with the
            // removal in OnPollingDeactivated to avoid duplicate ticks.
            _appTimers.ClockEvent.AddHandler(Update);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _appTimers.ClockEvent.RemoveHandler(Update);
        }

        private void UpdateConfigProperties()
        {
            ConfigHasTimeZone = Config?.TimeZone != null;
            // Whole hours convert directly; for example, a TimeZone of 3 gives an offset of 3
            // hours, and no zone gives zero.
            ConfigTimeZoneUtcOffset = Config?.TimeZone != null
                ? TimeSpan.FromHours(Config.TimeZone.Value)
                : TimeSpan.Zero;
        }

        protected virtual void Update()
        {
            if (ConfigHasTimeZone)
            {
                // The result is UTC plus the offset, so it keeps DateTimeKind.Utc even though it
                // represents zone-local wall time.
                CurrentTime = DateTime.UtcNow.Add(ConfigTimeZoneUtcOffset);
            }
            else
            {
                CurrentTime = DateTime.Now;
            }
            string config = Config?.TimeZoneCaption != null ? Environment.NewLine + Config.TimeZoneCaption : string.Empty;
            // The tooltip has a culture-formatted date line, a 24-hour time line such as 14:05:09,
            // and the caption on a third line only when one is set.
            ToolTip = CurrentTime.ToString("dddd, dd MMMM yyyy") + Environment.NewLine +
                      CurrentTime.ToString("HH:mm:ss") +
                      config;
        }
    }
}
