/*
 * Shows a small 2x2 tile chart of one analog telemetry value over a recent time window. A document
 * id is accepted only when it resolves to an analog TMA key, and that step builds the TmAnalog,
 * loads its properties from the data API and derives chart parameters. While polling is active, a
 * nested background service calls Update in a loop. Update loads points for the configured mode,
 * replaces the bound Points collection in one batch and rebuilds the tooltip. Replacing the
 * configuration also triggers an Update straight away.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
    /// <summary>
    /// Registers the widget with its factory id, group, order and glyph. The non-shared creation
    /// policy gives each import its own view model instance.
    /// </summary>
    [WidgetAttribute(
        FactoryId = 450,
        DocumentType = typeof(IChart2X2Widget),
        FactoryName = "График 2x2",
        GroupId = 12,
        OrderIx = 1,
        Glyph = '\uE501'
    )]
    [ViewType(typeof(Chart2X2WidgetView))]
    [Export(typeof(IChart2X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class Chart2X2WidgetViewModel : OpenDocumentButton, IChart2X2Widget
    {
        #region Fields

        /// <summary>
        /// Used for both ends of the time range shown in the tooltip, for example 14:05:00.
        /// </summary>
        private const string TooltipTimeFormat = "HH:mm:ss";
        private readonly IOikDataApi _api;
        private UpdateService _updateService;
        private ChartParameters _parameters;
        private TmAnalog _tmAnalog;

        #endregion

        #region OverridenFromOpenDocumentButton

        public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.Need;

        public override KeyInputMethod DocIdInputMethod => KeyInputMethod.AnDOrCRTMA;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhileWidgetIsVisible;

        public override TileType TileType => TileType.Double;

        #endregion

        #region Properties

        /// <summary>
        /// Bound chart data; Update clears and refills it while notifications are suspended, so the
        /// view redraws once per refresh.
        /// </summary>
        public IObservableCollection<ChartPoint> Points { get; }

        public ChartParameters Parameters
        {
            get => _parameters;
            private set
            {
                // The equality check stops a change notification from being raised when the same
                // value is assigned again.
                if (Equals(_parameters, value)) return;
                _parameters = value;
                OnPropertyChanged();
            }
        }

        public TmAnalog TmAnalog
        {
            get { return _tmAnalog; }
            private set
            {
                if (_tmAnalog == value) return;
                _tmAnalog = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Milliseconds to wait after one Update finishes before the next one starts, so refreshes
        /// never overlap.
        /// </summary>
        private const int UpdateInterval = 2000;

        private ChartWidgetSettings _config;

        public ChartWidgetSettings Config
        {
            get => _config;
            set
            {
                if (Equals(_config, value)) return;
                _config = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ConstructorDestructor

        [ImportingConstructor]
        public Chart2X2WidgetViewModel(IOikDataApi api, IInfrastructure infr)
        {
            _api = api;

            Points = new BindableCollection<ChartPoint>();

            OverrideCommandTargets(VarKeys.SimpleGraph);


            Width = 80;
            Height = 80;
            ColSpan = 2;
            RowSpan = 2;


            // Settings are edited through a dialog confirmed with OK. When a new settings instance
            // replaces the old one, it is stored and the chart reloads at once instead of waiting
            // for the next tick.
            var configPs = AddConfigurationProvider<ChartWidgetSettings>(DataObjectEditMethod.DlgInputOK);
            configPs.SetOnReplaceInstance((_, config, _) =>
            {
                Config = config;
                Update();
            });

            // Server feature flags are read once here; Update checks them to decide whether the
            // impulse and micro-series modes can run.
            AreMicroSeriesEnabled = infr.TmServerFeatures.AreMicroSeriesEnabled;
            IsImpulseArchiveEnabled = infr.TmServerFeatures.IsImpulseArchiveEnabled;
        }

        #endregion

        #region Init

        protected override void OnInitialize()
        {
            // Loads the persisted settings so that Config.Mode and Config.Minutes are available to
            // Update.
            Config = TryGetConfiguration<ChartWidgetSettings>();
        }

        #endregion

        protected override void OnPollingActivated(bool isFirst)
        {
            // A new service is created on each activation, so a stopped service is never
            // restarted.
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _updateService.StopAsync();
        }


        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // Rejects null keys, keys that cannot be read as TMA, and TMA keys of any non-analog
            // type; returning false leaves TargetDocId unchanged.
            if (VarKey.IsNull(newId) || !newId.TryAsTma(out var oik) || oik.Type != TmaType.Analog)
            {
                return false;
            }

            TmAnalog = new TmAnalog(oik.Ch, oik.Rtu, oik.Point);
            // This must finish before Parameters is built, because ChartParameters.Create reads
            // the TechParameters this call loads.
            await _api.UpdateTagPropertiesAndClassData(TmAnalog);
            Parameters = ChartParameters.Create(TmAnalog.TechParameters);

            TargetDocId = newId;
            return true;
        }

        public bool AreMicroSeriesEnabled { get; } 
        public bool IsImpulseArchiveEnabled { get; }

        private bool _isThisModeEnabled;
        public bool IsThisModeEnabled
        {
            get => _isThisModeEnabled;
            private set
            {
                if (_isThisModeEnabled == value) return;
                _isThisModeEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Picks the data source from Config.Mode. Impulse and average modes need the impulse
        /// archive, micro-series need server support, and any other mode reads the ordinary retro
        /// archive; each call falls back to an empty list when the API returns null.
        /// </summary>
        private async Task Update()
        {
            var points = new List<ITmAnalogRetro>();

            switch (Config.Mode)
            {
                case ChartWidgetSettingsMode.Impulse:
                {
                    if (IsImpulseArchiveEnabled)
                    {
                        IsThisModeEnabled = true;
                        // The window covers the last Config.Minutes minutes up to now, for example
                        // 10:15:20 to 10:45:20 for 30 minutes at 10:45:20.
                        points.AddRange(
                            await _api.GetImpulseArchiveInstant(
                                TmAnalog,
                                new TmAnalogRetroFilter(
                                    DateTime.Now.AddMinutes(-Config.Minutes),
                                    DateTime.Now
                                ),
                                PreferApi.LocalFirst
                            ) ?? []);
                    }
                    else
                    {
                        // When the mode is unsupported, points stays empty and the tooltip below
                        // explains why.
                        IsThisModeEnabled = false;
                    }

                    break;
                }
                case ChartWidgetSettingsMode.ImpulseAvg:
                {
                    if (IsImpulseArchiveEnabled)
                    {
                        IsThisModeEnabled = true;
                        points.AddRange(
                            await _api.GetImpulseArchiveAverage(
                                TmAnalog,
                                new TmAnalogRetroFilter(
                                    DateTime.Now.AddMinutes(-Config.Minutes),
                                    DateTime.Now
                                ),
                                PreferApi.LocalFirst
                            ) ?? []);
                    }
                    else
                    {
                        IsThisModeEnabled = false;
                    }

                    break;
                }
                case ChartWidgetSettingsMode.MicroSeries:
                {
                    if (AreMicroSeriesEnabled)
                    {
                        IsThisModeEnabled = true;

                        // Only one analog is requested, so only the first returned series is used,
                        // with its element order reversed.
                        var microseries = await _api.GetAnalogsMicroSeries([TmAnalog])!;
                        points.AddRange(microseries?.FirstOrDefault()?.Reverse() ?? []);
                    }
                    else
                    {
                        IsThisModeEnabled = false;
                    }

                    break;
                }
                default:
                {
                    // The basic retro mode is always available; unlike the impulse modes, its
                    // start time is passed through StripSeconds.
                    IsThisModeEnabled = true;
                    //базовый режим
                    points.AddRange(
                        await _api.GetAnalogRetro(
                            TmAnalog,
                            new TmAnalogRetroFilter(
                                DateTime.Now.AddMinutes(-Config.Minutes).StripSeconds(),
                                DateTime.Now
                            ),
                            0,
                            PreferApi.LocalFirst
                        ) ?? []);
                    break;
                }
            }

            // Suspending notifications during Clear and AddRange avoids a redraw for each item;
            // Refresh then raises a single update.
            Points.IsNotifying = false;
            Points.Clear();
            Points.AddRange(ChartPointUtil.CreateFromITmAnalogRetro(points));
            Points.IsNotifying = true;
            Points.Refresh();

            
            // If the result is empty and the mode is disabled, the tooltip names the missing
            // server feature. Only micro-series and the two impulse modes can disable a mode, so
            // any mode other than micro-series is reported as a missing impulse archive.
            if (points.Count == 0)
            {
                if (!IsThisModeEnabled)
                {
                    string reason = 
                        Config.Mode == ChartWidgetSettingsMode.MicroSeries 
                        ? "микросерии не поддерживаются сервером" 
                        : "импульс-архив не поддерживается сервером";
                    ToolTip = $"{TmAnalog.Name}, {TmAnalog.Unit} ({reason})";
                }
                else 
                {
                    ToolTip = TmAnalog.Name + ", " + TmAnalog.Unit;
                }
            }
            else
            {
                // With data, the range comes from the first and last points in the order the
                // source returned them.
                ToolTip = TmAnalog.Name + ", " + TmAnalog.Unit + Environment.NewLine +
                "От " + points.First().Time.ToString(TooltipTimeFormat) +
                " до " + points.Last().Time.ToString(TooltipTimeFormat);
            }
        }

        #region Service

        /// <summary>
        /// Calls the owner's Update repeatedly until it is stopped. Each pass awaits Update before
        /// the delay starts, so two refreshes never run at the same time.
        /// </summary>
        private class UpdateService : BackgroundService
        {
            private readonly Chart2X2WidgetViewModel _owner;


            public UpdateService(Chart2X2WidgetViewModel owner)
            {
                _owner = owner;
            }


            protected override async Task ExecuteAsync(CancellationToken stoppingToken)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        await _owner.Update();
                    }
                    catch (Exception)
                    {
                        // A failed refresh is skipped; the next tick tries again.
                    }
                    // A stop requested during the delay ends the loop through cancellation of the
                    // delay itself; the loop condition handles a stop requested between passes.
                    await Task.Delay(UpdateInterval, stoppingToken);
                }
            }
        }
        #endregion
    }
}
