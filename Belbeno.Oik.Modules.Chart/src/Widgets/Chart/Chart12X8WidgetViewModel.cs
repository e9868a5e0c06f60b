/*
 * View model for a 12x8 grid tile that charts up to four analog TM channels, one row per channel.
 * Accepting a document id parses comma-separated addresses, builds one ChartSeriesData per address
 * and then loads data. While polling is active, a background loop calls Update, and a replaced
 * configuration also calls it on the thread pool. Update fetches each series' points in the way
 * Config.Mode selects, replaces them, and widens the shared time axis over all series. IsReady,
 * ErrorMessage and _hasLoadError form the shared state that decides whether a pass runs and what
 * the tile shows.
 */
using AppBaseNs.ShellServices;
using System.ComponentModel;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart;

[Widget(FactoryId = FactoryIds.Chart12X8Widget, DocumentType = typeof(IChart12X8Widget), FactoryName = "График 12x8", GroupId = 12, OrderIx = 2, Glyph = '\uE501')]
[ViewType(typeof(Chart12X8WidgetView))]
[Export(typeof(IChart12X8Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class Chart12X8WidgetViewModel : LightDocument, IChart12X8Widget
{
    /// <summary>
    /// Polling loop that runs Update, waits UpdateInterval and repeats until stopped. A failed pass
    /// is logged and the loop goes on.
    /// </summary>
    private class UpdateService : BackgroundService
    {
        private readonly Chart12X8WidgetViewModel _owner;
        public UpdateService(Chart12X8WidgetViewModel owner)
        {
            _owner = owner;
        }
        
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Update takes no token, so a stop requested during a pass is seen only at the
                    // delay or at the loop check.
                    await _owner.Update();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Ошибка циклического опроса виджета графиков");
                }
                // The delay is outside the try, so cancelling during the wait ends ExecuteAsync
                // through Task.Delay's cancellation exception rather than being logged as an
                // error.
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }

    private readonly IOikDataApi _api;
    private UpdateService _updateService;
    private IObservableCollection<ChartSeriesData> _series;
    private ChartParameters _parameters;
    private TmAnalog _tmAnalog;
    /// <summary>
    /// Pause between polling passes in milliseconds, about one pass every two seconds plus the time
    /// Update takes.
    /// </summary>
    private const int UpdateInterval = 2000;

    public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.Simple;
    public override KeyInputMethod DocIdInputMethod => KeyInputMethod.SingleAnalog;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Strategy;

    // Legacy compatibility
    public IObservableCollection<ChartSeriesData> Series
    {
        get => _series;
        set
        {
            if (Equals(_series, value)) return;
            _series = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Series)));
        }
    }

    // Legacy compatibility
    public ChartParameters Parameters
    {
        get => _parameters;
        private set
        {
            if (Equals(_parameters, value)) return;
            _parameters = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parameters)));
        }
    }

    // Legacy compatibility
    public TmAnalog TmAnalog
    {
        get => _tmAnalog;
        private set
        {
            if (_tmAnalog == value) return;
            _tmAnalog = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(TmAnalog)));
        }
    }


    /// <summary>
    /// Update returns at its guard while this is null, so no data loads until a configuration
    /// exists.
    /// </summary>
    public ChartWidgetSettings Config
    {
        get => _config;
        set
        {
            if (Equals(_config, value)) return;
            _config = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Config)));
        }
    }

    /// <summary>
    /// Both server feature flags are read once in the constructor; Update stops the tile with an
    /// error when Config.Mode needs a feature that is off.
    /// </summary>
    public bool AreMicroSeriesEnabled { get; }

    public bool IsImpulseArchiveEnabled { get; }

    public bool IsReady
    {
        get => _isReady;
        set
        {
            if (_isReady == value) return;
            _isReady = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReady)));
        }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
            _errorMessage = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessage)));
        }
    }

    [ImportingConstructor]
    public Chart12X8WidgetViewModel(IOikDataApi api, IInfrastructure infr)
    {
        _api = api;
        Series = new BindableCollection<ChartSeriesData>();
        // Default size 480x320 and a 12-column by 8-row span, matching the factory name.
        Width = 480;
        Height = 320;
        ColSpan = 12;
        RowSpan = 8;
        AddConfigurationProvider<ChartWidgetSettings>()
            .SetOnReplaceInstance((p, config, payload) =>
            {
                // NOTE: данный приём (с отсреловкой метода обновления на пул задачу) позволяет не блокировать
                // работу других виджетов в случае повторного обновления конфигурации уже работающего виджета
                if (config != null) Config = config;
                Task.Run(async () => { await Update(); });
            });
        AreMicroSeriesEnabled = infr.TmServerFeatures.AreMicroSeriesEnabled;
        IsImpulseArchiveEnabled = infr.TmServerFeatures.IsImpulseArchiveEnabled;
    }

    protected override void OnInitialize()
    {
        // Loads any stored configuration before polling starts; without one, Config stays null and
        // passes are skipped.
        Config = TryGetConfiguration<ChartWidgetSettings>();
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        // Each activation makes a fresh loop, and deactivation stops the latest one; neither
        // StartAsync nor StopAsync is awaited.
        _updateService = new UpdateService(this);
        _updateService.StartAsync();
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        _updateService?.StopAsync();
    }

    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        // Clearing the flag makes a load failure under the previous id stop letting Update run
        // while the tile is not ready.
        _hasLoadError = false;
        if (VarKey.IsNull(newId))
        {
            IsReady = false;
            ErrorMessage = "ТМ-адреса не заданы";
            return false;
        }
        // Null, empty, comma-only or any unparsable entry rejects the whole id with a message, and
        // the current series are left untouched.
        var addrsStr = newId.AsString();
        if (string.IsNullOrEmpty(addrsStr))
        {
            IsReady = false;
            ErrorMessage = "ТМ-адреса не заданы";
            return false;
        }

        // Парсим через запятую до 4 адресов
        var addresses = new List<TmAddr>();
        // RemoveEmptyEntries drops empty pieces, so "a,,b" gives two entries; whitespace-only
        // pieces are kept and are trimmed before parsing.
        var tmAddresses = addrsStr.Split(',', StringSplitOptions.RemoveEmptyEntries);
        TmAddr addr = default;
        foreach (var addrStr in tmAddresses)
        {
            if (TmAddr.TryParse(addrStr.Trim(), out addr, TmType.Analog) == false)
            {
                IsReady = false;
                ErrorMessage = "Ошибочный ТМ-адрес: " + addrStr;
                return false;
            }
            addresses.Add(addr);
        }
        // Reached when the string holds only commas, since the split then yields no entries.
        if (addresses.Count == 0)
        {
            IsReady = false;
            ErrorMessage = "ТМ-адреса не заданы";
            return false;
        }

        // Создаём серии данных
        Series.Clear();
        // Every entry is parsed, but only the first four get series; five valid addresses give
        // four series, each with CntSeries 4.
        var cntSeries = Math.Min(addresses.Count, 4);

        for (int i = 0; i < cntSeries; i++)
        {
            var tmAnalog = new TmAnalog(addresses[i].Ch, addresses[i].Rtu, addresses[i].Point);
            // Tag name and technical parameters are fetched before the series is built; a null
            // name falls back to the address text.
            await _api.UpdateTagPropertiesAndClassData(tmAnalog);
            Series.Add(new ChartSeriesData
            {
                SeriesName = tmAnalog.Name ?? addresses[i].ToString(),
                TmAnalog = tmAnalog,
                Points = new BindableCollection<ChartPoint>(),
                Parameters = ChartParameters.Create(tmAnalog.TechParameters),
                CntSeries = cntSeries
            });
        }

        // Для legacy кода
        if (Series.Any())
        {
            TmAnalog = Series.First().TmAnalog;
            Parameters = Series.First().Parameters;
        }

        // Rows and flags are set before IsReady, and Update runs directly, so data appears without
        // waiting for the next polling cycle.
        UpdateRowHeights();
        IsReady = true;
        ErrorMessage = null;
        await Update();
        return true;
    }
    

    /// <summary>
    /// Gives each filled row an equal star share and collapses the rest; with two series, rows 1
    /// and 2 each take half and rows 3 and 4 get height 0.
    /// </summary>
    private void UpdateRowHeights()
    {
        var count = Series.Count;
        
        RowHeight1 = count >= 1 ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        RowHeight2 = count >= 2 ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        RowHeight3 = count >= 3 ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        RowHeight4 = count >= 4 ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        
        HasSeries1 = count >= 1;
        HasSeries2 = count >= 2;
        HasSeries3 = count >= 3;
        HasSeries4 = count >= 4;
    }

    /// <summary>
    /// Spans the shared time axis over every point of every series. For example, points from 10:00
    /// to 10:30 in one series and from 10:05 to 10:40 in another give 10:00 to 10:40.
    /// </summary>
    private void UpdateGlobalTimeAxis()
    {
        if (Series.Count == 0) 
            return;
        
        var allPoints = Series
            .Where(s => s.Points != null && s.Points.Count > 0)
            .SelectMany(s => s.Points)
            .ToList();
        
        if (allPoints.Any())
        {
            GlobalMinTime = allPoints.Min(p => p.Time);
            GlobalMaxTime = allPoints.Max(p => p.Time);
        }
        else
        {
            // Fallback: считаем MinTime/MaxTime из минут назад до сейчас
            // Округление по минутам (убираем секунды)
            var minutes = Config?.Minutes ?? 60;
            GlobalMinTime = DateTime.Now.AddMinutes(-minutes).StripSeconds();
            GlobalMaxTime = DateTime.Now.StripSeconds();
        }
    }

    private DateTime _globalMinTime;
    private DateTime _globalMaxTime;
    private bool _hasSeries1;
    private bool _hasSeries2;
    private bool _hasSeries3;
    private bool _hasSeries4;
    private ChartWidgetSettings _config;
    private bool _isReady;
    private string _errorMessage;
    /// <summary>
    /// Set when any series fails in a pass. It lets later passes run while IsReady is false, and it
    /// is cleared at the start of each pass and on a new document id.
    /// </summary>
    private bool _hasLoadError;
    private GridLength _rowHeight1;
    private GridLength _rowHeight2;
    private GridLength _rowHeight3;
    private GridLength _rowHeight4;

    public GridLength RowHeight1
    {
        get => _rowHeight1;
        set
        {
            if (_rowHeight1 == value) return;
            _rowHeight1 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RowHeight1)));
        }
    }

    public GridLength RowHeight2
    {
        get => _rowHeight2;
        set
        {
            if (_rowHeight2 == value) return;
            _rowHeight2 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RowHeight2)));
        }
    }

    public GridLength RowHeight3
    {
        get => _rowHeight3;
        set
        {
            if (_rowHeight3 == value) return;
            _rowHeight3 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RowHeight3)));
        }
    }

    public GridLength RowHeight4
    {
        get => _rowHeight4;
        set
        {
            if (_rowHeight4 == value) return;
            _rowHeight4 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RowHeight4)));
        }
    }

    public bool HasSeries1
    {
        get => _hasSeries1;
        set
        {
            if (_hasSeries1 == value) return;
            _hasSeries1 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSeries1)));
        }
    }

    public bool HasSeries2
    {
        get => _hasSeries2;
        set
        {
            if (_hasSeries2 == value) return;
            _hasSeries2 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSeries2)));
        }
    }

    public bool HasSeries3
    {
        get => _hasSeries3;
        set
        {
            if (_hasSeries3 == value) return;
            _hasSeries3 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSeries3)));
        }
    }

    public bool HasSeries4
    {
        get => _hasSeries4;
        set
        {
            if (_hasSeries4 == value) return;
            _hasSeries4 = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasSeries4)));
        }
    }

    public DateTime GlobalMinTime
    {
        get => _globalMinTime;
        set
        {
            if (DateTime.Equals(_globalMinTime, value)) return;
            _globalMinTime = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GlobalMinTime)));
        }
    }

    public DateTime GlobalMaxTime
    {
        get => _globalMaxTime;
        set
        {
            if (DateTime.Equals(_globalMaxTime, value)) return;
            _globalMaxTime = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GlobalMaxTime)));
        }
    }

    private async Task Update()
    {
        // Вызывается поочерёдно из таймера и напрямую при обновлении конфигурации
        // A tile left not ready by a failed data load keeps retrying on the next cycle.
        if ((!IsReady && !_hasLoadError) || Series.Count == 0 || Config == null)
        {
            return;
        }
        // Reset per pass, so the result reflects only failures in this pass.
        _hasLoadError = false;

        // Series load one after another, and each has its own try, so one failing channel does not
        // stop the others from loading.
        for (int i = 0; i < Series.Count; i++)
        {
            var series = Series[i];
            var pointsList = new List<ITmAnalogRetro>();
            try
            {
                switch (Config.Mode)
                {
                    case ChartWidgetSettingsMode.Archive:
                    {
                        // An unsupported mode returns at once with _hasLoadError false and IsReady
                        // false, so later passes stop at the guard until a new document id is
                        // accepted.
                        if (IsImpulseArchiveEnabled == false)
                        {
                            ErrorMessage = "Импульс-архив не поддерживается на сервере";
                            IsReady = false;
                            return;
                        }

                        // Archive and ArchiveAvg request instant or averaged impulse-archive
                        // values over the last Config.Minutes.
                        var tmRetros = await _api.GetImpulseArchiveInstant(series.TmAnalog,
                            new TmAnalogRetroFilter(DateTime.Now.AddMinutes(-Config.Minutes), DateTime.Now));
                        if (tmRetros != null)
                        {
                            pointsList.AddRange(tmRetros);
                        }
                        break;
                    }
                    case ChartWidgetSettingsMode.ArchiveAvg:
                    {
                        if (IsImpulseArchiveEnabled == false)
                        {
                            ErrorMessage = "Импульс-архив не поддерживается на сервере";
                            IsReady = false;
                            return;
                        }

                        var tmRetros = await _api.GetImpulseArchiveAverage(series.TmAnalog,
                            new TmAnalogRetroFilter(DateTime.Now.AddMinutes(-Config.Minutes), DateTime.Now));
                        if (tmRetros != null)
                        {
                            pointsList.AddRange(tmRetros);
                        }
                        break;
                    }
                    case ChartWidgetSettingsMode.MicroSeries:
                    {
                        if (AreMicroSeriesEnabled == false)
                        {
                            ErrorMessage = "Микро-серии не поддерживается на сервере";
                            IsReady = false;
                            return;
                        }

                        // Micro series take an array of channels and ignore Config.Minutes; only
                        // the first returned sequence is used, added in reverse order.
                        var tmRetros = await _api.GetAnalogsMicroSeries(new [] {series.TmAnalog});
                        if (tmRetros != null && tmRetros.Any())
                        {
                            pointsList.AddRange(tmRetros.FirstOrDefault()?.Reverse() ?? Array.Empty<ITmAnalogRetro>());
                        }
                        break;
                    }
                    default:
                    {
                        // The default mode reads retro data over the last Config.Minutes, passing
                        // the window start through StripSeconds.
                        var tmRetro = await _api.GetAnalogRetro(series.TmAnalog, new TmAnalogRetroFilter(DateTime.Now.AddMinutes(-Config.Minutes).StripSeconds(), DateTime.Now));
                        if (tmRetro != null)
                        {
                            pointsList.AddRange(tmRetro);
                        }
                        break;
                    }
                }

                // Points are replaced only after the fetch and conversion succeed, so a series
                // that fails keeps its previous points; a new collection is assigned instead of
                // clearing the old one.
                var points = ChartPointUtil.CreateFromITmAnalogRetro(pointsList);
                series.Points = new BindableCollection<ChartPoint>();
                series.Points.AddRange(points);
                // Last value and display bounds are recomputed after the new points are in place.
                series.UpdateLastValueWithUnit();
                series.UpdateDisplayMinMaxFromParameters();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Ошибка загрузки данных для серии {series.SeriesName}");
                // The error set here stays until a later pass loads every series without failure,
                // which clears it and sets the tile ready again.
                ErrorMessage = $"Ошибка загрузки: {ex.Message}";
                IsReady = false;
                _hasLoadError = true;
            }
        }
        
        // The axis is recomputed even after failures, over the points each series now holds.
        UpdateGlobalTimeAxis();
        // The tile becomes ready again only when every series in this pass loaded.
        if (_hasLoadError) return;
        IsReady = true;
        ErrorMessage = null;
    }
}
