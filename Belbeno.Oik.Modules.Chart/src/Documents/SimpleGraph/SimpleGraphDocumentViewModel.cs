/*
 * Drives a chart document for telemetry parameters: it keeps up to ten series, a visible time
 * range with a chosen or automatic step, a data mode and a source type, and rebuilds the plotted
 * points by querying the data API. Most user actions end in ResetChart or BuildChart; BuildChart
 * loads each analog series from the impulse archive or a retrospective and each status series from
 * the event archive, split by day on a fresh build. The shared flags _exeRequest and _newRequest
 * serialise builds: a build requested while another runs is queued and started once the running
 * one finishes or restarts. Live mode runs a background loop that slides the range forward, while
 * outside live mode a five-second timer appends new points. The state is saved to and restored
 * from a ChartContext, and series are added from that context on first activation.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Serilog;
using Serilog.Events;
using SerilogTimings;
using SerilogTimings.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph;

/// <summary>
/// Модель представления документа-графика
/// </summary>
[RegularDocument(FactoryId = FactoryIds.SimpleGraph, DocumentType = typeof(ISimpleGraphDocument), FactoryName = "График", IconKey = "|TabChart")]
[Export(typeof(ISimpleGraphDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SimpleGraphDocumentViewModel: Document, ISimpleGraphDocument, IHandle<EventAggregatorTmAddr>
{
    #region Deps
    /// <summary>
    /// Source of server features, the event aggregator, the database service for user tag lists and
    /// the save-file dialog used by the exports.
    /// </summary>
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Data API used for tag properties, archive slices, averages, instant values, retrospectives,
    /// status events and current status.
    /// </summary>
    private readonly IOikDataApi _api;
    #endregion

    /// <summary>
    /// Side panel holding the telemetry tree browser on the right; the constructor tells that
    /// browser this document owns it, and ToggleTmTreeBrowser shows or hides it. It can be null, so
    /// calls through it use null-conditional access.
    /// </summary>
    private readonly SideScreenItem _tmTreeBrowserScreen;

    #region Testing

    /// <summary>
    /// Set only in OnViewLoaded; ExportToPNG draws through it, so the PNG export needs the view to
    /// have been loaded.
    /// </summary>
    private SimpleGraphDocumentView _view = null!;
    #endregion

    #region Timers

    /// <summary>
    /// Background loop that exists only while live mode runs: created when live mode is switched on
    /// or when polling is activated in live mode, stopped when live mode ends or polling is
    /// deactivated.
    /// </summary>
    private UpdateService? _updateService;
    /// <summary>
    /// Pause in milliseconds between two Update calls of the live loop.
    /// </summary>
    private const int UpdateInterval = 1000;
    /// <summary>
    /// Seconds that the right edge of a live range is placed ahead of the current time; SetInterval
    /// picks it per interval (for example 2 for the last minute, 30 for the last hour) and Update
    /// reuses it when it slides the range.
    /// </summary>
    private double _shiftLiveMode = 2;

    #endregion

    #region Limits

    /// <summary>
    /// Maximum number of series; AddSeries refuses more, the context loader takes only this many
    /// addresses and the add prompt is capped at it.
    /// </summary>
    private const int LimitCountSeries = 10;
    /// <summary>
    /// Largest horizontal zoom set after series are added; the same value is passed to StartTimer
    /// of the stop-button timer in BeforeRequest.
    /// </summary>
    public const int LimitZoom = 400;
    /// <summary>
    /// Ceiling on the points counted by CheckLimitPoints during one build pass across all series,
    /// days and event windows.
    /// </summary>
    private const int LimitCountPoints = 300_000;

    /// <summary>
    /// Порог числа точек на одной серии, при котором построение значений уводится с UI-потока.
    /// </summary>
    private const int PointsBuildingOffloadThreshold = 5000;

    /// <summary>
    /// Counts live ticks for ranges of an hour or more, so that Update moves such ranges only on
    /// every fifth tick.
    /// </summary>
    private int _countTimer;
    /// <summary>
    /// Preset interval last applied by SetInterval or read from the context; it is saved with the
    /// document and restores the range when no custom dates are known.
    /// </summary>
    private ChartTimeSpan _interval;
    /// <summary>
    /// Step in seconds used by the latest request; IsChangedStep compares against it, periodic
    /// updates request with it and TrackPointTolerance is derived from it.
    /// </summary>
    private int _actualStep;
    /// <summary>
    /// Raised by StopRequest; BuildChart checks it after each series and each event window, clears
    /// it and leaves the build.
    /// </summary>
    private bool stopRequest;

    /// <summary>
    /// Число точек графиков на данный момент для всех серий.
    /// </summary>
    private int _pointsOnChart;

    /// <summary>
    /// One-shot timer that shows the stop button when a build takes long; created with no due time,
    /// so it stays idle until BeforeRequest starts it and AfterRequest or RequestTick stops it.
    /// </summary>
    private readonly System.Threading.Timer _requestTimer;

    #endregion

    #region States

    /// <summary>
    /// True from the moment live mode is switched on until the first live build completes; while it
    /// is set, BuildChart treats every fetched analog point as history and none as the live tail.
    /// </summary>
    private bool firstStepLiveMode;
    /// <summary>
    /// Live flag read from the context; AddSeriesFromAddrList applies it only after the series
    /// exist and their range is set.
    /// </summary>
    private bool _startWithLiveMode = false;

    /// <summary>
    /// Display names from the context, matched to series by the position at which they are added.
    /// </summary>
    private List<string> _specialNames = new();
    /// <summary>
    /// Addresses from the context, turned into series by AddSeriesFromAddrList.
    /// </summary>
    private List<TmAddr> _tmAddrList = new();
    /// <summary>
    /// Visibility flags from the context, parallel to the address list.
    /// </summary>
    private List<bool> _visiblilityList = new();

    /// <summary>
    /// Custom range from the context; MinValue in the start means no custom range, and the preset
    /// _interval is used instead.
    /// </summary>
    private DateTime _customDateStart = DateTime.MinValue;
    private DateTime _customDateEnd = DateTime.MinValue;

    /// <summary>
    /// Build progress on a scale of roughly 0 to 10000, raised by BuildChart after each series of
    /// each day.
    /// </summary>
    private int _progress = 0;

    public int Progress
    {
        get => _progress;
        set
        {
            if (_progress == value)
            {
                return;
            }

            _progress = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Date-time format of the axis labels, chosen by SetLabelFormat from the length of the visible
    /// range and copied to each series.
    /// </summary>
    private string _labelFormat = null!;

    public string LabelFormat
    {
        get => _labelFormat;
        set
        {
            if (string.Equals(_labelFormat, value, StringComparison.Ordinal))
            {
                return;
            }

            _labelFormat = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Distance between shown axis labels; the property named Interval exposes it and is unrelated
    /// to the preset _interval.
    /// </summary>
    private int _labelInterval = 1;

    public int Interval
    {
        get => _labelInterval;
        set
        {
            if (_labelInterval == value)
            {
                return;
            }

            _labelInterval = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Trackball snapping: ApplyDataModeChanges switches it to AllClosePoints for instant values
    /// and back to ClosestPoint for the other modes.
    /// </summary>
    private TrackBallSnapMode _snapMode = TrackBallSnapMode.ClosestPoint;

    public TrackBallSnapMode SnapMode
    {
        get => _snapMode;
        set
        {
            if (_snapMode == value)
            {
                return;
            }

            _snapMode = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bound start border of the chart, copied from _actualDateStart by UpdateBorders.
    /// </summary>
    private DateTime _dateStart;

    public DateTime DateStart
    {
        get => _dateStart;
        set
        {
            if (DateTime.Equals(_dateStart, value))
            {
                return;
            }

            _dateStart = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bound end border of the chart, copied from _actualDateEnd by UpdateBorders.
    /// </summary>
    private DateTime _dateEnd;

    public DateTime DateEnd
    {
        get => _dateEnd;
        set
        {
            if (DateTime.Equals(_dateEnd, value))
            {
                return;
            }

            _dateEnd = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Start of the visible range. SetNewRange and the range-change handlers write this field
    /// directly, bypassing the clamping in ActualDateStart.
    /// </summary>
    public DateTime _actualDateStart = DateTime.Today;
    /// <summary>
    /// Start of the range that the latest build actually requested; IsShiftRange compares the
    /// visible range against it.
    /// </summary>
    private DateTime _requestDateStart;

    /// <summary>
    /// Pool of colours still free for analog series: AddSeries takes and removes the first one,
    /// DeleteSeries puts a deleted series' colour back at the front and FullReset refills the pool.
    /// </summary>
    private List<Color> _colorsSeries = new(ScaleCalculate.colorsSeries.ToList());

    /// <summary>
    /// End of the visible range, written directly by the same code paths as _actualDateStart.
    /// </summary>
    public DateTime _actualDateEnd = DateTime.Now;
    /// <summary>
    /// End of the range that the latest build requested.
    /// </summary>
    private DateTime _requestDateEnd;

    /// <summary>
    /// Busy flag shared by builds, batch additions and periodic updates. While it is set,
    /// BuildChart only queues a rebuild, live and periodic updates skip their tick, DeleteSeries
    /// refuses and range changes do not rebuild.
    /// </summary>
    private bool _exeRequest;
    /// <summary>
    /// Set while OnChangeInterval resets a live chart; a running BuildChart leaves at its next
    /// check and Update skips its tick.
    /// </summary>
    private bool _changeInterval;
    /// <summary>
    /// Pending rebuild: set when BuildChart is called during another build, then consumed either by
    /// the running build, which restarts its pass, or by AfterRequest, which starts a new build.
    /// </summary>
    private bool _newRequest;

    /// <summary>
    /// Время начала последнего построения графика.
    /// </summary>
    private DateTime buildChartTime;

    /// <summary>
    /// Polling starts at the first activation, which is when OnPollingActivated gets isFirst and
    /// loads the series from the context.
    /// </summary>
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnFirstActivating;
    public override bool UseCustomization => true;
    /// <summary>
    /// The document context is a ChartContext: CreateSerializationDocumentContext produces it and
    /// CustomizeImpl reads it.
    /// </summary>
    public override Type SerializableContextType => typeof(ChartContext);
    /// <summary>
    /// Set by ResetChart and cleared by the next BuildChart pass; only that pass may split the
    /// request by days, and ResetChart skips its own build when another build has already consumed
    /// the flag.
    /// </summary>
    private bool _firstBuild;
    /// <summary>
    /// Set at the end of the constructor; until then source-type and data-mode changes are only
    /// recorded, not applied.
    /// </summary>
    private bool _isConstructed;

    /// <summary>
    /// Режим данных, с которым документ сейчас построен.
    /// </summary>
    private ChartDataMode _shownDataMode = ChartDataMode.Slice;

    /// <summary>
    /// Source type the chart is currently built with, so OnChartSourceTypeChanged can tell a real
    /// change from a repeated value.
    /// </summary>
    private ChartSourceType _shownChartSourceType = ChartSourceType.ImpulseArchive;

    /// <summary>
    /// Выбранный шаг (название) для каждого режима данных.
    /// </summary>
    private readonly Dictionary<ChartDataMode, string> _stepNamesByMode = [];

    /// <summary>
    /// Идет программная перезагрузка списка шагов.
    /// </summary>
    private bool _stepsReloading;

    /// <summary>
    /// Режим данных был сброшен из «Средние» в «Срезы» при переходе в онлайн; при выходе
    /// из онлайна восстанавливается режим «Средние», если пользователь его не менял.
    /// </summary>
    private bool _liveModeCoercedAverages;

    /// <summary>
    /// Легаси-контекст, пришедший с запросом графика; применяется после построения серий.
    /// </summary>
    private ChartContext? _legacyContext;

    /// <summary>
    /// Идет программное применение режима данных из легаси-контекста — перестройка графика не выполняется.
    /// </summary>
    private bool _legacyDataModeApplying;

    /// <summary>
    /// Side panels of this document, with this view model as their parent.
    /// </summary>
    public SideScreen SideScreen { get; }

    /// <summary>
    /// Visibility of each series as saved with the document. The getter fills a missing list with
    /// true for each address, because AddSeriesFromAddrList pairs addresses with flags through Zip,
    /// which stops at the shorter sequence; for three addresses and an empty list it yields [true,
    /// true, true].
    /// </summary>
    public List<bool> VisiblilityStates
    {
        get
        {
            if (_visiblilityList.Count == 0 && _tmAddrList.Count > 0)
            {
                _visiblilityList = Enumerable.Repeat(true, _tmAddrList.Count).ToList();
            }

            return _visiblilityList;
        }
        set
        {
            if (Equals(VisiblilityStates, value))
            {
                return;
            }

            _visiblilityList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Length of the visible range; the automatic step, label format, maximum zoom and step list
    /// are all derived from it.
    /// </summary>
    private TimeSpan _timeSpan => _actualDateEnd - _actualDateStart;

    /// <summary>
    /// User-facing start of the range. Setting it clears the preset template, keeps the range
    /// between one minute and 1095 days by moving the end, and rebuilds the chart when series
    /// exist.
    /// </summary>
    public DateTime ActualDateStart
    {
        get => _actualDateStart;
        set
        {
            if (value == _actualDateStart)
            {
                return;
            }

            _actualDateStart = value;
            OnPropertyChanged(nameof(_timeSpan));
            OnPropertyChanged(nameof(StepCaption));
            OnPropertyChanged(nameof(EffectiveStep));
            OnPropertyChanged();
            IntervalTemplate = null;
            // A range shorter than a minute is widened to an hour: a start set to 10:00 with the
            // end at 10:00:30 moves the end to 11:00. The nested ActualDateEnd setter then finds
            // the span within bounds, so the recursion stops there.
            if ((_actualDateEnd - value).TotalMinutes < 1)
            {
                ActualDateEnd = _actualDateStart.AddMinutes(60);
            }
            else if ((_actualDateEnd - value).TotalDays > 1095)
            {
                // A range over 1095 days is cut to exactly 1095 days after the new start.
                ActualDateEnd = _actualDateStart.AddDays(1095);
            }

            // Without series there is nothing to rebuild; the new range is used by the next build.
            if (SeriesList.Count > 0)
            {
                ResetChart();
                UpdateBorders();
            }
        }
    }

    /// <summary>
    /// Mirror of ActualDateStart: here the start is moved to keep the range between one minute and
    /// 1095 days.
    /// </summary>
    public DateTime ActualDateEnd
    {
        get => _actualDateEnd;
        set
        {
            if (value == _actualDateEnd)
            {
                return;
            }

            _actualDateEnd = value;
            OnPropertyChanged(nameof(_timeSpan));
            OnPropertyChanged(nameof(StepCaption));
            OnPropertyChanged(nameof(EffectiveStep));
            OnPropertyChanged();
            IntervalTemplate = null;
            // An end less than a minute after the start pulls the start back to an hour before the
            // end.
            if ((value - _actualDateStart).TotalMinutes < 1)
            {
                ActualDateStart = _actualDateEnd.AddMinutes(-60);
            }
            else if ((value - _actualDateStart).TotalDays > 1095)
            {
                ActualDateStart = _actualDateEnd.AddDays(-1095);
            }

            if (SeriesList.Count > 0)
            {
                ResetChart();
                UpdateBorders();
            }
        }
    }

    /// <summary>
    /// The split charts are shown only in split mode and only when at least one analog series
    /// exists; status series have their own charts.
    /// </summary>
    public bool IsMultiChartVisible => IsMultiSeriesMode && SeriesList.Any(s => !s.IsStatus);

    /// <summary>
    /// The combined chart is shown only in combined mode and only when at least one analog series
    /// exists.
    /// </summary>
    public bool IsAllInOneChartVisible => !IsMultiSeriesMode && SeriesList.Any(s => !s.IsStatus);

    #endregion

    #region Zoom

    /// <summary>
    /// Zoom of the first series stands for all split charts, since the range-change handlers copy
    /// one series' zoom to every other series.
    /// </summary>
    private Size multiZoom => SeriesList.Count > 0 ? SeriesList[0].Zoom : new (1, 1);

    private Size _zoomMain;

    public Size ZoomMain
    {
        get => _zoomMain;
        set
        {
            if (Size.Equals(_zoomMain, value))
            {
                return;
            }

            _zoomMain = value;
            OnPropertyChanged();
        }
    }

    private Point _posMain;

    public Point PosMain
    {
        get => _posMain;
        set
        {
            if (Point.Equals(_posMain, value))
            {
                return;
            }

            _posMain = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region View-models

    private bool _isAKF;

    public bool IsAKF
    {
        get => _isAKF;
        set
        {
            if (_isAKF == value)
            {
                return;
            }

            _isAKF = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Pushes the document-wide technical-parameter flag down to each series.
    /// </summary>
    public void OnIsTechParamsVisibleChanged()
    {
        foreach (var srs in SeriesList)
        {
            srs.IsTechParamsVisible = IsTechParamsVisible;
        }
    }

    private bool _isTechParamsVisible = true;

    public bool IsTechParamsVisible
    {
        get => _isTechParamsVisible;
        set
        {
            if (_isTechParamsVisible == value)
            {
                return;
            }

            _isTechParamsVisible = value;
            OnIsTechParamsVisibleChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Pushes the point-marker flag down to each series.
    /// </summary>
    public void OnIsPointsVisibleChanged()
    {
        foreach (var srs in SeriesList)
        {
            srs.IsPointsVisible = IsPointsVisible;
        }
    }

    private bool _isPointsVisible;

    public bool IsPointsVisible
    {
        get => _isPointsVisible;
        set
        {
            if (_isPointsVisible == value)
            {
                return;
            }
            _isPointsVisible = value;
            OnIsPointsVisibleChanged();
            OnPropertyChanged();
        }
    }

    private bool _isTableVisible;

    public bool IsTableVisible
    {
        get => _isTableVisible;
        set
        {
            if (_isTableVisible == value)
            {
                return;
            }

            _isTableVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Initial maximum zoom equal to LimitZoom horizontally with no vertical zoom; ResetChart
    /// recalculates it from the range length.
    /// </summary>
    private Size _maxZoom = new(400, 1);

    public Size MaxZoom
    {
        get => _maxZoom;
        set
        {
            if (_maxZoom == value)
            {
                return;
            }

            _maxZoom = value;
            OnMaxZoomChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Copies the maximum zoom to each series.
    /// </summary>
    public void OnMaxZoomChanged()
    {
        if (SeriesList.Count > 0)
        {
            foreach (var srs in SeriesList)
            {
                srs.MaxZoom = MaxZoom;
            }
        }
    }

    /// <summary>
    /// Pan and zoom default to horizontal only; live mode switches them off.
    /// </summary>
    private ChartPanZoomMode _zoomMode = ChartPanZoomMode.Horizontal;

    public ChartPanZoomMode ZoomMode
    {
        get => _zoomMode;
        set
        {
            if (_zoomMode == value)
            {
                return;
            }

            _zoomMode = value;
            OnZoomModeChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Copies the pan-zoom mode to each series.
    /// </summary>
    public void OnZoomModeChanged()
    {
        foreach (var srs in SeriesList)
        {
            srs.ZoomMode = ZoomMode;
        }
    }

    /// <summary>
    /// Applies a live-mode switch. The data mode is synced first, so averages are replaced by
    /// slices before any live request. Switching on stops the periodic timer, disables and resets
    /// zoom and sets the last five minutes before starting the live loop; switching off stops the
    /// loop, restarts the periodic timer if enabled, restores horizontal zoom and hides the
    /// current-value labels.
    /// </summary>
    public void OnIsLiveModeChanged()
    {
        SyncDataModeForLiveMode();
        if (_isLiveMode)
        {
            StopPeriodicUpdate();
            // The first live build loads the whole range as history; later builds split history
            // and live tail.
            firstStepLiveMode = true;
            ZoomMode = ChartPanZoomMode.None;
            ResetZoom();
            // In live mode SetInterval only moves the borders with the live lead; it does not
            // clear or rebuild the series.
            SetInterval(ChartTimeSpan.Last5Minutes);
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }
        else
        {
            // Stopping is not awaited; the loop ends when its token is cancelled.
            _updateService?.StopAsync();
            if (IsPeriodicUpdateEnabled)
            {
                StartPeriodicUpdate();
            }

            ZoomMode = ChartPanZoomMode.Horizontal;
            foreach (var item in SeriesList)
            {
                item.IsVisibleCurrentValue = false;
            }
        }

        NotifyStepCaption();
    }

    private bool _isLiveMode;

    public bool IsLiveMode
    {
        get => _isLiveMode;
        set
        {
            if (_isLiveMode == value)
            {
                return;
            }

            // The field is updated before OnIsLiveModeChanged runs, because that method and
            // SetInterval read it.
            _isLiveMode = value;
            OnPropertyChanged(nameof(IsEnableSteps));
            OnPropertyChanged(nameof(StepCaption));
            OnPropertyChanged(nameof(EffectiveStep));
            OnIsLiveModeChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Сбрасывает график: удаляет все серии и загруженные данные, сбрасывает цвета серий,
    /// заново применяет текущий контекст документа и добавляет серии из него.
    /// </summary>
    public void FullReset()
    {
        // Snapshot of the current state; CreateSerializationDocumentContext returns null when
        // there are no series, so this method needs series to exist, which
        // OnIsMultiSeriesModeChanged checks.
        var context = (ChartContext)CreateSerializationDocumentContext();

        //онлайн-обновление выключается до повторных запросов к серверу, чтобы построения не пересекались
        if (context.LiveMode)
        {
            // Turning live mode off here stops the live loop; CustomizeImpl then stores the
            // context's live flag again, and AddSeriesFromAddrList switches live mode back on
            // after the series are rebuilt.
            IsLiveMode = false;
        }

        // A new collection replaces the bound one, so the charts drop every series at once.
        SeriesList = new BindableCollection<Series>();
        _colorsSeries = [.. ScaleCalculate.colorsSeries.ToList()];
        // Reapplying the snapshot restores the address list, names, visibility flags, range and
        // modes the series will be rebuilt from.
        CustomizeImpl(true, DocumentCustomizationPoint.Loaded, null, context);
        // Series are re-added on the UI thread, one request after another, from the restored
        // address list.
        Execute.OnUIThread(() => AddSeriesFromAddrList(_tmAddrList));
    }

    /// <summary>
    /// Changing between split and combined charts marks each series and then rebuilds everything
    /// through FullReset; with no series nothing needs rebuilding.
    /// </summary>
    public void OnIsMultiSeriesModeChanged()
    {
        if (SeriesList.Count == 0)
        {
            return;
        }

        foreach (var srs in SeriesList)
        {
            srs.IsMulti = IsMultiSeriesMode;
        }

        FullReset();
    }

    private bool _isMultiSeriesMode = true;

    public bool IsMultiSeriesMode
    {
        get => _isMultiSeriesMode;
        set 
        {
            if (_isMultiSeriesMode == value)
            {
                return;
            }

            _isMultiSeriesMode = value;
            OnPropertyChanged(nameof(IsMultiChartVisible));
            OnPropertyChanged(nameof(IsAllInOneChartVisible));
            OnIsMultiSeriesModeChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Тип источника данных для графиков: импульс-архив или ретроспектива.
    /// </summary>
    private ChartSourceType _chartSourceType = ChartSourceType.ImpulseArchive;

    public ChartSourceType ChartSourceType
    {
        get => _chartSourceType;
        set
        {
            if (_chartSourceType == value)
            {
                return;
            }

            // Every flag derived from the source type is notified before OnChartSourceTypeChanged
            // applies the change to the series and the chart.
            _chartSourceType = value;
            OnPropertyChanged(nameof(IsRetroMode));
            OnPropertyChanged(nameof(IsAverageMode));
            OnPropertyChanged(nameof(IsMinMaxVisible));
            OnPropertyChanged(nameof(StepCaption));
            OnPropertyChanged(nameof(EffectiveStep));
            OnPropertyChanged(nameof(IsInstantValuesMode));
            OnPropertyChanged(nameof(IsStepVisible));
            OnPropertyChanged(nameof(IsDataModeVisible));
            OnChartSourceTypeChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Режим графика: <see cref="AppBaseNs.Interfaces.ChartDataMode.Slice"/> — срезы на
    /// заданном шаге, <see cref="AppBaseNs.Interfaces.ChartDataMode.Average"/> — средние
    /// за заданный шаг, <see cref="AppBaseNs.Interfaces.ChartDataMode.Instant"/> —
    /// мгновенные значения. В онлайн-режиме средние недоступны.
    /// </summary>
    private ChartDataMode _dataMode = ChartDataMode.Slice;

    public ChartDataMode DataMode
    {
        get => _dataMode;
        set
        {
            if (_dataMode == value)
            {
                return;
            }

            // Derived names and flags are notified first; OnDataModeChanged then applies the new
            // mode to the series and the chart.
            _dataMode = value;
            OnPropertyChanged(nameof(DataModeName));
            OnPropertyChanged(nameof(DataModeShortName));
            OnPropertyChanged(nameof(IsAverageMode));
            OnPropertyChanged(nameof(IsMinMaxVisible));
            OnPropertyChanged(nameof(StepCaption));
            OnPropertyChanged(nameof(EffectiveStep));
            OnPropertyChanged(nameof(IsInstantValuesMode));
            OnPropertyChanged(nameof(IsStepVisible));
            OnDataModeChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Names of the data modes offered in the selector; ReloadDataModeList replaces the whole
    /// collection when live mode changes.
    /// </summary>
    private IObservableCollection<string> _dataModeList = null!;

    public IObservableCollection<string> DataModeList
    {
        get => _dataModeList;
        set
        {
            if (_dataModeList == value)
            {
                return;
            }

            _dataModeList = value;
            OnPropertyChanged(nameof(DataModeList));
        }
    }

    /// <summary>
    /// Selector-facing name of DataMode. The setter accepts only a name that parses to a mode
    /// different from the current one and allowed in the current live state; any other value is
    /// dropped.
    /// </summary>
    public string DataModeName
    {
        get => ChartDataModeUtil.Name(DataMode);
        set
        {
            if (string.Equals(DataModeName, value, StringComparison.Ordinal))
            {
                return;
            }

            if (ChartDataModeUtil.TryParseName(value, out var mode) && mode != DataMode
                && ChartDataModeUtil.GetModes(IsLiveMode).Contains(mode))
            {
                // A mode chosen by the user cancels the automatic return to averages after live
                // mode.
                _liveModeCoercedAverages = false;
                DataMode = mode;
            }

            // Notified even when the value was rejected, so the selector shows the current mode
            // again.
            OnPropertyChanged(nameof(DataModeName));
        }
    }

    public string DataModeShortName => ChartDataModeUtil.ShortName(DataMode);

    /// <summary>
    /// Rebuilds the chart for a new source type, but only after construction and only when the type
    /// differs from the one the chart shows.
    /// </summary>
    public void OnChartSourceTypeChanged()
    {
        // До завершения конструктора и без фактической смены типа график не перестраивается
        if (!_isConstructed || ChartSourceType == _shownChartSourceType)
        {
            _shownChartSourceType = ChartSourceType;
            return;
        }

        _shownChartSourceType = ChartSourceType;
        ApplyDataModeChanges();
    }

    /// <summary>
    /// Вызывается после смены режима данных.
    /// </summary>
    public void OnDataModeChanged()
    {
        // Same guard as for the source type: before construction or for an unchanged mode only the
        // shown mode is recorded.
        if (!_isConstructed || DataMode == _shownDataMode)
        {
            _shownDataMode = DataMode;
            return;
        }

        _shownDataMode = DataMode;
        // While a legacy context is being applied the mode reaches the series without a rebuild.
        ApplyDataModeChanges(rebuild: !_legacyDataModeApplying);
    }

    /// <summary>
    /// В онлайне «Средние» недоступны: при переходе онлайн они сбрасываются в «Срезы»
    /// с запоминанием, при выходе — восстанавливаются, если пользователь режим не менял.
    /// Список режимов перезагружается в любом случае.
    /// </summary>
    private void SyncDataModeForLiveMode()
    {
        // Switching live on with averages selected remembers the coercion and falls back to
        // slices. Each DataMode assignment runs OnDataModeChanged, which applies the mode and
        // rebuilds when series exist.
        if (IsLiveMode && DataMode == ChartDataMode.Average)
        {
            _liveModeCoercedAverages = true;
            DataMode = ChartDataMode.Slice;
        }
        else if (!IsLiveMode && _liveModeCoercedAverages)
        {
            // Leaving live mode after such a coercion restores averages, unless DataModeName
            // cleared the flag because the user picked a mode meanwhile.
            _liveModeCoercedAverages = false;
            DataMode = ChartDataMode.Average;
        }

        ReloadDataModeList();
    }

    /// <summary>
    /// Перезагружает список режимов данных, доступных в текущем режиме (онлайн или нет).
    /// </summary>
    private void ReloadDataModeList()
    {
        // The list is rebuilt from the modes allowed in the current live state, so averages
        // disappear from it in live mode.
        DataModeList = new BindableCollection<string>(ChartDataModeUtil.GetModes(IsLiveMode).Select(mode => ChartDataModeUtil.Name(mode)));
    }

    /// <summary>
    /// Применяет режим данных к сериям, перезагружает шаги и, при необходимости,
    /// перестраивает график и перезапускает периодическое обновление.
    /// </summary>
    private void ApplyDataModeChanges(bool rebuild = true)
    {
        // Each series gets the flags that decide how its values and min/max bands are drawn.
        foreach (var series in SeriesList)
        {
            series.IsInstantValuesMode = IsInstantValuesMode;
            series.IsMinMaxVisible = IsMinMaxVisible;
        }

        SnapMode = IsInstantValuesMode ? TrackBallSnapMode.AllClosePoints : TrackBallSnapMode.ClosestPoint;
        // The step list depends on whether averages are shown, so it is reloaded without
        // triggering a build.
        ReloadSteps();
        Refresh();
        // When only syncing state, the chart and the timers are left untouched.
        if (!rebuild)
        {
            return;
        }

        // ResetChart starts a new build for the new mode.
        if (SeriesList.Count > 0)
        {
            ResetChart();
        }

        // The periodic timer is restarted so that its next tick comes a full period after the mode
        // change.
        if (IsPeriodicUpdateEnabled && !IsLiveMode)
        {
            StopPeriodicUpdate();
            StartPeriodicUpdate();
        }
    }

    /// <summary>
    /// Источник данных — ретроспектива.
    /// </summary>
    public bool IsRetroMode => ChartSourceType == ChartSourceType.Retrospective;

    /// <summary>
    /// Средние значения (не для ретроспективы).
    /// </summary>
    public bool IsAverageMode => !IsRetroMode && DataMode == ChartDataMode.Average;

    /// <summary>
    /// Мгновенные значения (не для ретроспективы).
    /// </summary>
    public bool IsInstantValuesMode => !IsRetroMode && DataMode == ChartDataMode.Instant;

    public bool IsMinMaxVisible => IsAverageMode;
    /// <summary>
    /// Retrospectives have no data-mode selector; instant values and retrospectives have no step
    /// selector.
    /// </summary>
    public bool IsDataModeVisible => !IsRetroMode;
    public bool IsStepVisible => !IsInstantValuesMode && !IsRetroMode;

    /// <summary>
    /// Allows the five-second timer outside live mode; it starts enabled.
    /// </summary>
    private bool _isPeriodicUpdateEnabled = true;

    public bool IsPeriodicUpdateEnabled
    {
        get => _isPeriodicUpdateEnabled;
        set
        {
            if (_isPeriodicUpdateEnabled == value)
            {
                return;
            }
            _isPeriodicUpdateEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Можно ли менять шаг: не во время построения графика и не в онлайн-режиме.
    /// </summary>
    public bool IsEnableSteps => EnableChangeChart && !IsLiveMode;

    private bool _isShowTimePicker;

    public bool IsShowTimePicker
    {
        get => _isShowTimePicker;
        set
        {
            if (_isShowTimePicker == value)
            {
                return;
            }

            _isShowTimePicker = value;
            OnPropertyChanged();
        }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
            {
                return;
            }

            _isBusy = value;
            OnPropertyChanged();
        }
    }

    private bool _isEnabledChart;

    public bool IsEnabledChart
    {
        get => _isEnabledChart;
        set
        {
            if (_isEnabledChart == value)
                return;

            _isEnabledChart = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Export
    /// <summary>
    /// Commands bound to the export items of the tool menu; each calls the export method of the
    /// same name.
    /// </summary>
    private ICommand ExportToXLSCommand { get; }
    private ICommand ExportToPNGCommand { get; }
    private ICommand ExportToCSVCommand { get; }

    /// <summary>
    /// Command that shows or hides the tree-browser panel.
    /// </summary>
    private ICommand ToggleTmTreeBrowserCommand { get; }

    #endregion

    /// <summary>
    /// Shown by RequestTick when a build runs too long and hidden by StopRequest and AfterRequest.
    /// </summary>
    private bool _isButtonStopVisible;

    public bool IsButtonStopVisible
    {
        get => _isButtonStopVisible;
        set
        {
            if (_isButtonStopVisible == value)
                return;

            _isButtonStopVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// False while a build runs, which also disables the step selector through IsEnableSteps.
    /// </summary>
    private bool _enableChangeChart;

    public bool EnableChangeChart
    {
        get => _enableChangeChart;
        set
        {
            if (_enableChangeChart == value)
                return;

            _enableChangeChart = value;
            OnPropertyChanged(nameof(IsEnableSteps));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True for zero or one series.
    /// </summary>
    public bool IsSingleSeries => SeriesList.Count < 2;

    private IObservableCollection<Series> _seriesList = null!;

    /// <summary>
    /// Setting a new collection notifies every property derived from the series; adding to or
    /// removing from the same collection does not.
    /// </summary>
    public IObservableCollection<Series> SeriesList
    {
        get => _seriesList;
        set
        {
            if (Equals(_seriesList, value))
                return;

            _seriesList = value;
            OnPropertyChanged(nameof(IsMultiChartVisible));
            OnPropertyChanged(nameof(IsAllInOneChartVisible));
            OnPropertyChanged(nameof(multiZoom));
            OnPropertyChanged(nameof(IsSingleSeries));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Descriptions of the analog retrospectives, headed by the catch-all entry; filled by
    /// LoadRetros.
    /// </summary>
    private IObservableCollection<string> _retroList = null!;

    public IObservableCollection<string> RetroList
    {
        get => _retroList;
        set
        {
            if (Equals(_retroList, value))
                return;

            _retroList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Backing list; LoadRetros fills it in step with RetroList.
    /// </summary>
    private List<uint> _retroSteps = [];

    /// <summary>
    /// Периоды ретроспектив. Индексация параллельна <see cref="RetroList"/>; период 0 — «Любая кроме средних».
    /// </summary>
    private List<uint> RetroSteps
    {
        get => _retroSteps;
        set
        {
            if (Equals(_retroSteps, value))
                return;

            _retroSteps = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Step names valid for the current range and mode, refilled by LoadSteps.
    /// </summary>
    private IObservableCollection<string> _stepList = null!;

    public IObservableCollection<string> StepList
    {
        get => _stepList;
        set
        {
            if (Equals(_stepList, value))
                return;

            _stepList = value;
            OnPropertyChanged();
        }
    }

    private string? _selectedRetroName;

    /// <summary>
    /// Selected retrospective; selecting one may rebuild the chart through OnRetroNameChanged.
    /// </summary>
    public string? RetroName
    {
        get => _selectedRetroName;
        set
        {
            if (string.Equals(_selectedRetroName, value, StringComparison.Ordinal))
                return;

            _selectedRetroName = value;
            OnRetroNameChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Last retrospective name that OnRetroNameChanged acted on, so the same name is not processed
    /// twice.
    /// </summary>
    private string? _retroName;
    /// <summary>
    /// Index of the selected retrospective in RetroList, passed to GetAnalogRetro; it starts at 0,
    /// the catch-all entry.
    /// </summary>
    private int _retroNum;
    /// <summary>
    /// Period of the selected retrospective; 0 makes BuildChart use the computed step instead.
    /// </summary>
    private int _retroStep = 0;

    /// <summary>
    /// Looks up the selected name in RetroList, takes the period at the same index from RetroSteps
    /// and rebuilds only when the index changes. Because _retroNum starts at 0, selecting the
    /// catch-all entry first does not rebuild.
    /// </summary>
    public async void OnRetroNameChanged()
    {
        if (RetroName.IsNullOrEmpty() || RetroList.IsNullOrEmpty() || RetroName == _retroName)
        {
            return;
        }

        _retroName = RetroName;
        var retroNum = RetroList.IndexOf(RetroName!);
        if (RetroSteps.Count > retroNum)
        {
            _retroStep = (int)RetroSteps[retroNum];
        }
        if (retroNum != _retroNum)
        {
            _retroNum = retroNum;
            await BuildChart();
        }
    }

    private string? _stepName;

    public string? StepName
    {
        get => _stepName;
        set
        {
            if (string.Equals(_stepName, value, StringComparison.Ordinal))
                return;

            // The caption is notified before OnStepNameChanged may start a build with the new
            // step.
            _stepName = value;
            OnPropertyChanged(nameof(StepCaption));
            OnStepNameChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Step chosen by the user in seconds; 0 means automatic, computed from the range by
    /// EffectiveStep.
    /// </summary>
    private int CustomStep;

    /// <summary>
    /// An automatic step shows the step computed from the range length in seconds, the live state
    /// and averaging; a chosen step shows its name.
    /// </summary>
    public string StepCaption => CustomStep == 0
        ? $"Шаг: авто ({ScaleCalculate.GetStepText(ScaleCalculate.GetActualStep((int)_timeSpan.TotalSeconds, IsLiveMode, IsAverageMode))})"
        : $"Шаг: {StepName}";

    /// <summary>
    /// Последний заголовок шага, о котором было сообщено привязке.
    /// </summary>
    private string? _shownStepCaption;

    /// <summary>
    /// Сообщает привязанному заголовку об изменении только при фактическом изменении значения.
    /// </summary>
    private void NotifyStepCaption()
    {
        // UpdateBorders, the live-mode switch, ReloadSteps and OnStepNameChanged call this after
        // every change that may alter the caption.
        string caption = StepCaption;
        if (caption == _shownStepCaption)
        {
            return;
        }

        _shownStepCaption = caption;
        NotifyOfPropertyChange(() => StepCaption);
    }

    /// <summary>
    /// Ignored during programmatic reloads of the step list and for names without a known step.
    /// Otherwise the step is remembered for the current data mode and the chart is rebuilt only
    /// when the number of seconds differs.
    /// </summary>
    public async void OnStepNameChanged()
    {
        if (_stepsReloading || StepName.IsNullOrEmpty() || StepList.IsNullOrEmpty())
            return;

        if (!ScaleCalculate.customStepsFull.TryGetValue(StepName!, out var customStep))
            return;

        //запоминаем шаг для выбранного режима — переключение обратно подставит его
        _stepNamesByMode[DataMode] = StepName!;
        if (customStep != CustomStep)
        {
            CustomStep = customStep;
            await BuildChart();
        }
        NotifyStepCaption();
    }

    public bool SimpleGraphEnable => true;

    /// <summary>
    /// Preset intervals offered as templates, with the label shown for each; the other
    /// ChartTimeSpan values are not offered here.
    /// </summary>
    private static readonly (ChartTimeSpan Span, string Label)[] OtherTemplates =
    [
        (ChartTimeSpan.Last5Minutes, "Последние 5 минут"),
        (ChartTimeSpan.Last6Hours, "Последние 6 часов"),
        (ChartTimeSpan.Last3Days, "Последние 3 дня"),
        (ChartTimeSpan.CurrentHour, "Текущий час"),
        (ChartTimeSpan.PreviousHour, "Предыдущий час"),
        (ChartTimeSpan.LastDay, "Сутки"),
        (ChartTimeSpan.CurrentMonth, "Текущий месяц"),
        (ChartTimeSpan.PreviousMonth, "Предыдущий месяц"),
    ];

    /// <summary>
    /// Labels of the templates in the same order as OtherTemplates.
    /// </summary>
    public IObservableCollection<string> TemplateList { get; } = new BindableCollection<string>(OtherTemplates.Select(t => t.Label));

    private ChartTimeSpan? _intervalTemplate;
    /// <summary>
    /// Preset the current range came from; the range setters set it to null once the user edits the
    /// dates.
    /// </summary>
    public ChartTimeSpan? IntervalTemplate
    {
        get => _intervalTemplate;
        private set
        {
            if (Equals(_intervalTemplate, value))
                return;
            _intervalTemplate = value;
            OnPropertyChanged(nameof(TemplateName));
            OnIntervalTemplateChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Label of the current template. When no template matches, FirstOrDefault returns the default
    /// tuple, so the label is null.
    /// </summary>
    public string TemplateName
    {
        get => OtherTemplates.FirstOrDefault(t => t.Span == IntervalTemplate).Label;
        set
        {
            if (string.Equals(TemplateName, value, StringComparison.Ordinal))
            {
                return;
            }

            // An unknown label yields a tuple with a null label and is ignored; a known one
            // applies its interval through OnChangeInterval.
            var template = OtherTemplates.FirstOrDefault(t => t.Label == value);
            if (template.Label != null && template.Span != IntervalTemplate)
            {
                OnChangeInterval(template.Span);
            }

            // Notified in every case so the selector falls back to the real template after an
            // ignored value.
            OnPropertyChanged(nameof(TemplateName));
        }
    }

    public void OnIntervalTemplateChanged()
    {
        NotifyOfPropertyChange(() => TemplateName);
    }

    private bool _isSeriesPanelVisible = true;

    /// <summary>
    /// Видимость панели серий.
    /// </summary>
    public bool IsSeriesPanelVisible
    {
        get => _isSeriesPanelVisible;
        set
        {
            if (_isSeriesPanelVisible == value)
            {
                return;
            }

            _isSeriesPanelVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Уникальный идентификатор группы курсоров графиков этого документа.
    /// </summary>
    public string TrackBallGroupId { get; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Конструктор модели
    /// </summary>
    [ImportingConstructor]
    public SimpleGraphDocumentViewModel(IInfrastructure infr, IOikDataApi api)
    {
        // Collections are created first because the setters and handlers run below read them.
        _infr = infr;
        _api = api;
        DisplayName = "Графики";

        SeriesList = new BindableCollection<Series>();
        RetroList = new BindableCollection<string>();
        RetroSteps = [];
        StepList = new BindableCollection<string>();
        // Servers without the impulse archive start with retrospectives.
        ChartSourceType = infr.TmServerFeatures.IsImpulseArchiveEnabled ? ChartSourceType.ImpulseArchive : ChartSourceType.Retrospective;
        DataMode = ChartDataMode.Slice;
        ReloadDataModeList();

        ExportToPNGCommand = new RelayCommand(_ => ExportToPNG());
        ExportToXLSCommand = new RelayCommand(_ => ExportToXLS());
        ExportToCSVCommand = new RelayCommand(_ => ExportToCSV());
        ToggleTmTreeBrowserCommand = new RelayCommand(_ => ToggleTmTreeBrowser());
        IsButtonStopVisible = false;
        EnableChangeChart = true;
        // LoadRetros is async void: it returns at its first await and fills RetroList when the
        // server answers.
        LoadRetros();
        _interval = ChartTimeSpan.Today;
        // Created without a due time, so it does not fire until BeforeRequest starts it.
        _requestTimer = new System.Threading.Timer(RequestTick);

        SideScreen = new SideScreen { Parent = this };
        // Adds the tree browser on the right side, then tells it this graph document owns it.
        _tmTreeBrowserScreen = SideScreen.AddItem(VarKeys.TmSideTreeBrowser, Sides.Right);
        (_tmTreeBrowserScreen?.GetDocument() as ITmSideTreeBrowserDocument)?.SetOwnerIsSimpleGraph(this);

        // From here on, source-type and data-mode changes rebuild the chart.
        _isConstructed = true;
    }

    /// <summary>
    /// Raises PropertyChanged with the calling member's name, or with the name passed in.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Таймер нажатой кнопки, если слишком долго идет построение, то показываем кнопку остановки построения
    /// </summary>
    private void RequestTick(object? state)
    {
        // Runs on a thread-pool thread of the timer; it shows the stop button once and stops the
        // timer again.
        IsButtonStopVisible = true;
        _requestTimer.StopTimer();
    }

    #region Load Retros

    /// <summary>
    /// Загрузка списка ретроспектив аналоговых параметров.
    /// </summary>
    private async void LoadRetros()
    {
        // Both lists are cleared together, so the index of each entry in RetroList matches its
        // period in RetroSteps.
        RetroList.Clear();
        RetroSteps.Clear();
        var retros = await _api.GetRetrosInfo(TmType.RetroAnalog);
        if (retros.IsNullOrEmpty())
        {
            return;
        }

        // The catch-all entry with period 0 is added only when the server reports retrospectives.
        RetroList.Add("Любая кроме средних");
        RetroSteps.Add(0);
        foreach (var retro in retros)
        {
            RetroList.Add(retro.Description);
            RetroSteps.Add(retro.Period);
        }
    }

    #endregion

    /// <summary>
    /// Заполнение комбобокса шагов. Если пользователь уже выбрал шаг и он существует в списке - сохраняем его.
    /// Иначе выбираем первое значение.
    /// </summary>
    private void LoadSteps()
    {
        //шаг, запомненный для текущего режима данных, имеет приоритет
        var selectedStepName = _stepNamesByMode.GetValueOrDefault(DataMode) ?? StepName;
        // The previous guard value is restored afterwards, so a call made inside ReloadSteps or
        // BeforeRequest keeps that caller's guard.
        var oldStepsReloading = _stepsReloading;
        _stepsReloading = true;
        try
        {
            StepList.Clear();
            // Step names come from the range length and whether averages are shown.
            StepList.AddRange(ScaleCalculate.GetStepNames(_timeSpan, IsAverageMode));
            // Keep the remembered or current step if the new list still contains it; otherwise
            // take the first key of customStepsFull. The guard keeps OnStepNameChanged from
            // starting a build.
            StepName = !selectedStepName.IsNullOrEmpty() && StepList.Contains(selectedStepName!)
                ? selectedStepName
                : ScaleCalculate.customStepsFull.Keys.First();
            // CustomStep is synced by hand because OnStepNameChanged was suppressed.
            SyncCustomStep();
        }
        finally
        {
            _stepsReloading = oldStepsReloading;
        }
    }

    private void SyncCustomStep()
    {
        // Steps are looked up by name in customStepsFull; an empty or unknown name gives 0, the
        // automatic step.
        CustomStep = ScaleCalculate.customStepsFull.TryGetValue(StepName ?? string.Empty, out var customStep) ? customStep : 0;
    }

    /// <summary>
    /// Перезагружает список шагов без перестройки графика.
    /// </summary>
    private void ReloadSteps()
    {
        // The guard is cleared afterwards even if loading fails.
        _stepsReloading = true;
        try
        {
            LoadSteps();
        }
        finally
        {
            _stepsReloading = false;
        }
        // The step and caption are resynced, since the guarded StepName change updated neither.
        SyncCustomStep();
        NotifyStepCaption();
    }

    protected override void OnViewLoaded(object view)
    {
        // Keeps the view for the PNG export.
        _view = (view as SimpleGraphDocumentView)!;
        base.OnViewLoaded(view);
    }

    protected override object CreateSerializationDocumentContext()
    {
        // With no series the method returns null instead of a context.
        if (SeriesList.Count == 0)
        {
            return null!;
        }

        // Addresses and visibility come from the series in their current order, analogs before
        // statuses, so a reload restores the same order.
        return new ChartContext
        {
            DisplayName = DisplayName,
            TmAddrList = [.. SeriesList.Select(srs => srs.TmTag.TmAddr)],
            SpecialNames = _specialNames,
            ChartSourceType = ChartSourceType,
            DataMode = DataMode,
            ChartTimeSpan = _interval,
            StartTime = ActualDateStart,
            EndTime = ActualDateEnd,
            LiveMode = IsLiveMode,
            MultiSeriesMode = IsMultiSeriesMode,
            TechParamsVisible = IsTechParamsVisible,
            IsTableVisible = IsTableVisible,
            IsMinMaxVisible = IsMinMaxVisible,
            IsInstantValuesMode = IsInstantValuesMode,
            IsPointsVisible = IsPointsVisible,
            IsSeriesPanelVisible = IsSeriesPanelVisible,
            VisiblilityList = [.. SeriesList.Select(srs => srs.IsVisible)]
        };
    }

    protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey? docId, object? documentContext)
    {
        // Only ChartContext values are applied; other contexts leave the document unchanged.
        if (documentContext is ChartContext context)
        {
            DisplayName = context.DisplayName ?? "Графики";
            _startWithLiveMode = context.LiveMode;
            // Live documents ignore the saved range, because live mode sets its own.
            if (!_startWithLiveMode)
            {
                // A saved custom range wins when both its ends are set; otherwise the saved
                // preset, or today, is used.
                if (context.EndTime != DateTime.MinValue && context.StartTime != DateTime.MinValue)
                {
                    _customDateEnd = context.EndTime;
                    _customDateStart = context.StartTime;
                }
                else
                {
                    _interval = context.ChartTimeSpan ?? ChartTimeSpan.Today;
                }
            }

            // Each nullable setting falls back to the current value when the context does not
            // carry it.
            IsMultiSeriesMode = context.MultiSeriesMode ?? IsMultiSeriesMode;
            IsTechParamsVisible = context.TechParamsVisible ?? IsTechParamsVisible;
            IsTableVisible = context.IsTableVisible ?? IsTableVisible;
            //тип источника из контекста приводится к возможностям сервера
            var normalizedSource = ChartLegacyMode.NormalizeSource(context.ChartSourceType ?? ChartSourceType, _infr.TmServerFeatures.IsImpulseArchiveEnabled);
            if (normalizedSource != ChartSourceType)
            {
                ChartSourceType = normalizedSource;
            }

            //явный режим данных применяется сразу, а режим легаси-контекста
            //определяется по интервалу после построения серий
            if (context.DataMode is { } explicitDataMode)
            {
                // An explicit mode discards any pending legacy context and is applied at once.
                _legacyContext = null;
                if (explicitDataMode != DataMode)
                {
                    DataMode = explicitDataMode;
                }
            }
            else
            {
                // Without an explicit mode the context is kept until ApplyLegacyDataMode, which
                // needs the range set while loading the series.
                _legacyContext = context;
            }

            IsPointsVisible = context.IsPointsVisible ?? IsPointsVisible;
            IsSeriesPanelVisible = context.IsSeriesPanelVisible ?? IsSeriesPanelVisible;
            // Names, addresses and visibility are taken as they are, to be used by the next
            // AddSeriesFromAddrList.
            _specialNames = context.SpecialNames;
            _tmAddrList = context.TmAddrList;
            VisiblilityStates = context.VisiblilityList;
        }
    }

    /// <summary>
    /// Live documents resume the live loop; others resume the periodic timer if it is enabled.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
        if (IsLiveMode)
        {
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }
        else if (IsPeriodicUpdateEnabled)
        {
            StartPeriodicUpdate();
        }

        // From now on tag addresses published through the event aggregator reach HandleAsync and
        // are added as series.
        _infr.EventAggregator.SubscribeOnUIThread(this);
        if (isFirst)
        {
            // Series from the saved context are added only at the first activation; later
            // activations keep the existing series.
            Execute.OnUIThread(() => AddSeriesFromAddrList(_tmAddrList));
        }
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        // Each source of automatic work stops on deactivation: the live loop, the periodic timer,
        // the stop-button timer and the event subscription.
        _updateService?.StopAsync();
        StopPeriodicUpdate();
        _requestTimer?.StopTimer();
        _infr.EventAggregator.Unsubscribe(this);
    }

    /// <summary>
    /// Переключает табличный вид
    /// </summary>
    public void ToggleTableMode()
    {
        IsTableVisible = !IsTableVisible;
    }

    /// <summary>
    /// Переключает видимость панели серий
    /// </summary>
    public void ToggleSeriesPanel()
    {
        IsSeriesPanelVisible = !IsSeriesPanelVisible;
    }

    /// <summary>
    /// Публичный метод для обновления графиков
    /// </summary>
    public void UpdateChart()
    {
        // Without series there is nothing to rebuild.
        if (SeriesList.Count == 0)
            return;

        ResetChart();
    }

    /// <summary>
    /// Обновление графиков при изменении видимости панели серий
    /// </summary>
    public void OnIsSeriesPanelVisible()
    {
        // Refresh re-reads every bound property, including the panel layout.
        Refresh();
    }

    /// <summary>
    /// Добавление графиков из контекста
    /// </summary>
    private async void AddSeriesFromAddrList(List<TmAddr> addrList)
    {
        // Replaces the series with those from the address list, at most LimitCountSeries of them,
        // then sets the saved range, applies a legacy data mode and finally the saved live flag.
        // It is async void, so callers continue before the series are loaded.
        if (addrList.IsNullOrEmpty())
        {
            return;
        }

        SeriesList.Clear();

        if (addrList.Count > LimitCountSeries)
        {
            ShowToastError("Достигнуто максимальное количество серий");
        }

        // The busy flag holds off builds and deletions while the series are added one by one.
        _exeRequest = true;
        // Addresses are paired with their visibility flags; addresses past the limit are dropped
        // after the toast.
        foreach (var (addr, isVisible) in addrList.Zip(VisiblilityStates).Take(LimitCountSeries))
        {
            await AddSeries(addr, isInBatch: true, isVisible);
        }
        _exeRequest = false;

        // Outside live mode, setting the range clears and rebuilds the series.
        if (_customDateStart != DateTime.MinValue)
            SetNewRange(_customDateStart, _customDateEnd);
        else
            SetInterval(_interval);

        // The legacy mode is resolved after the range is set, because it depends on the range
        // length.
        ApplyLegacyDataMode();

        // Live mode is switched on last, so its own interval and loop start with the series in
        // place.
        IsLiveMode = _startWithLiveMode;
    }

    /// <summary>
    /// Применить легаси-контекст графика (без явного режима данных): режим данных
    /// определяется по контексту и интервалу запроса. Вызывается после добавления серий,
    /// когда интервал запроса уже задан.
    /// </summary>
    private void ApplyLegacyDataMode()
    {
        // One-shot: the stored legacy context is taken and cleared, so a second call does nothing.
        var context = _legacyContext;
        _legacyContext = null;
        if (context == null)
        {
            return;
        }

        // Legacy slice contexts get the one-second step, set under the reload guard so no build
        // starts, and remembered for slices.
        if (ChartLegacyMode.IsSlicesSource(context.ChartSourceType))
        {
            //для срезов из легаси-контекста выбирается шаг «1 с»
            var oldStepsReloading = _stepsReloading;
            _stepsReloading = true;
            try
            {
                StepName = "1 с";
                _stepNamesByMode[ChartDataMode.Slice] = StepName;
            }
            finally
            {
                _stepsReloading = oldStepsReloading;
            }
        }

        // The data mode is resolved from the legacy context and the current range length.
        var resolved = ChartLegacyMode.ResolveDataMode(context, _timeSpan);
        if (resolved == DataMode)
        {
            return;
        }

        //программное применение режима не перестраивает график
        _legacyDataModeApplying = true;
        try
        {
            DataMode = resolved;
        }
        finally
        {
            _legacyDataModeApplying = false;
        }
    }

    /// <summary>
    /// Добавление новой серии
    /// </summary>
    /// <param name="addr">ТМ-точка</param>
    /// <param name="isInBatch">При добавлении из списка, дальнейшие действия выполняются при последней серии</param>
    /// <returns></returns>
    private async Task<bool> AddSeries(TmAddr addr, bool isInBatch = false, bool isVisible = true)
    {
        // An address already on the chart is rejected with a toast.
        if (SeriesList.Any(series => series.TmTag.TmAddr.Equals(addr)))
        {
            ShowToast($"На графиках уже есть параметр с адресом {addr}");
            return false;
        }

        var tmTag = TmTag.Create(addr);
        // At the limit the series is refused; in a batch the caller has already reported it.
        if (SeriesList.Count == LimitCountSeries)
        {
            if (!isInBatch)
            {
                ShowToastError("Достигнуто максимальное количество серий");
            }
            return false;
        }

        // Loads the tag's properties and class data, including whether it is a status.
        await _api.UpdateTagPropertiesAndClassData(tmTag);
        // The special name is taken by the position the new series will get; past the end of the
        // list it is null.
        var specialName = _specialNames.IsNullOrEmpty() ? "" : _specialNames!.ElementAtOrDefault(SeriesList.Count);
        // Status series use the base colour; analog series take the first free colour, or the
        // first palette colour when the pool is empty.
        var color = ScaleCalculate.colorsSeries.First();

        if (!tmTag.IsStatus)
        {
            if (_colorsSeries.Count > 0)
            {
                color = _colorsSeries.First();
            }
        }
        else
        {
            color = ScaleCalculate.baseColor;
        }

        //подгружаем данные для технических параметров
        var tempAnalog = new TmAnalog(tmTag.TmAddr.Ch, tmTag.TmAddr.Rtu, tmTag.TmAddr.Point);
        // The same address is loaded again as an analog to obtain its technical parameters for the
        // zone display.
        await _api.UpdateTagPropertiesAndClassData(tempAnalog);

        SeriesList.Add(new Series(tmTag, color, IsMultiSeriesMode, specialName)
        {
            IsVisible = isVisible,
            IsMinMaxVisible = IsMinMaxVisible,
            IsInstantValuesMode = IsInstantValuesMode,
            IsPointsVisible = IsPointsVisible,
            TechZoneParams = new ChartZoneParameters(tempAnalog.TechParameters),
            IsTechParamsVisible = IsTechParamsVisible
        });

        // Re-sorting keeps analog series ahead of status series; OrderBy is stable, so within each
        // group the order of adding is kept.
        var sortedSeries = SeriesList.OrderBy(s => s.IsStatus).ToList();

        SeriesList.Clear();
        foreach (var sortedSeriesItem in sortedSeries)
        {
            SeriesList.Add(sortedSeriesItem);
        }

        // The chosen colour leaves the pool; removing a colour that is not in it changes nothing.
        _colorsSeries.Remove(color);
        return true;
    }

    /// <summary>
    /// Остановка построения графика
    /// </summary>
    public void StopRequest()
    {
        // Only sets flags; the running build sees stopRequest at its next check and leaves.
        stopRequest = true;
        IsButtonStopVisible = false;
        IsBusy = false;
    }

    /// <summary>
    /// Добавление одного графика
    /// </summary>
    public async void AddTmTag()
    {
        List<TmAddr> tmAddrList = null!;
        // The prompt accepts a single address or a list, capped at the series limit.
        if (!await this.GetRelevantModalService().TryPromptTmAddrOrListAsync(result => tmAddrList = result, TmType.Unknown, "Введите ТМ-адрес телепараметра", "Добавить на график", null, LimitCountSeries))
        {
            return;
        }

        // Going over the limit is reported, but the addresses are still added until the limit is
        // reached.
        if (tmAddrList.Count + SeriesList.Count > LimitCountSeries)
        {
            ShowToastError("Достигнуто максимальное количество серий");
        }

        await AddSeriesBatch(tmAddrList);
    }

    /// <summary>
    /// Добавление одного графика из буфера обмена
    /// </summary>
    public async void AddTmTagFromClipboard()
    {
        TmAddr tmAddr = null!;
        var text = Clipboard.GetText();
        // Text that does not parse as an address only produces a toast.
        if (!TmAddr.TryParse(text, out tmAddr, TmType.Unknown))
        {
            ShowToast("Буфер обмена не содержит ТМ-адрес");
        }
        else
        {
            await ExecuteAddTmAddr(tmAddr);
        }
    }

    /// <summary>
    /// Добавление графиков из списка
    /// </summary>
    public async void AddTmTagList()
    {
        var tmListDtoes = await _infr.DbService.GetOwnAndForeignTmTagLists();
        // User lists are offered by name, keyed by id.
        var tmLists = tmListDtoes.ToDictionary(x => x.Id, x => x.Name);
        Guid selectedId = Guid.Empty;
        if (!await this.GetRelevantModalService().TrySelectGuidAsync(id => selectedId = id,
                new SelectGuidDialogOptions
                {
                    Title = "Добавление телепараметров",
                    Content = "Выберите пользовательский список",
                    OkButtonContent = "Добавить на график",
                    Values = tmLists,
                    IsFilterVisible = true
                }))
        {
            return;
        }

        if (selectedId == Guid.Empty)
        {
            ShowToastError("Системная ошибка выбора пользовательского списка");
            return;
        }

        // Analog addresses are always taken; status addresses only after confirmation.
        var (statuses, analogs, _) = await _infr.DbService.GetTmTagListTags(selectedId);
        var tmAddrList = new List<TmAddr>(analogs);

        //если список содержит статусы, предложить их добавить
        bool addStatuses = statuses.Count > 0;
        if (addStatuses)
        {
            addStatuses = await this.GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
            {
                Content = "В пользовательском списке присутствуют сигналы, добавить их на график?",
                OkButtonContent = "Добавить сигналы на график",
                CancelButtonContent = "Не добавлять на график",
            });
        }

        if (addStatuses)
        {
            tmAddrList.AddRange(statuses);
        }

        // A list with nothing to add ends here with a toast.
        if (tmAddrList.Count == 0)
        {
            ShowToast("В пользовательском списке нет телепараметров для добавления");
            return;
        }

        if (tmAddrList.Count + SeriesList.Count > LimitCountSeries)
        {
            ShowToastError("Достигнуто максимальное количество серий");
        }

        await AddSeriesBatch(tmAddrList);
    }

    /// <summary>
    /// Adds the series one by one once no batch or build is running, holding off builds meanwhile,
    /// then rebuilds the chart once.
    /// </summary>
    private async Task AddSeriesBatch(List<TmAddr> tmAddrList)
    {
        // Waits in 100 ms steps for the busy flag to drop.
        while (_exeRequest)
        {
            await Task.Delay(100);
        }

        _exeRequest = true;
        try
        {
            foreach (var tmAddr in tmAddrList)
            {
                await AddSeries(tmAddr, isInBatch: true);
                await Task.Delay(100);
            }
        }
        finally
        {
            // The flag is cleared even if an addition fails.
            _exeRequest = false;
        }

        // After the batch the series are cleared, zoom and step are reset and one build loads all
        // of them.
        ClearSeries();
        ResetChart();
        UpdateBorders();
        MaxZoom = new Size(LimitZoom, 1);
    }

    private async Task ExecuteAddTmAddr(TmAddr tmAddr)
    {
        // Waits for a running build without taking the busy flag itself.
        while (_exeRequest)
        {
            await Task.Delay(100);
        }

        // A refused address, duplicate or over the limit, leaves the chart as it is.
        if (!await AddSeries(tmAddr))
        {
            return;
        }

        ClearSeries();
        ResetChart();
        UpdateBorders();
        MaxZoom = new Size(LimitZoom, 1);
    }

    /// <summary>
    /// Переключает видимость серии
    /// </summary>
    public void ToggleSeriesVisibility(Series series)
    {
        series.IsVisible = !series.IsVisible;
    }

    /// <summary>
    /// Показать все графики
    /// </summary>
    public void ShowAllSeries()
    {
        foreach (var series in SeriesList)
        {
            series.IsVisible = true;
        }
    }

    /// <summary>
    /// Скрыть все графики
    /// </summary>
    public void HideAllSeries()
    {
        foreach (var series in SeriesList)
        {
            series.IsVisible = false;
        }
    }

    /// <summary>
    /// Удаление серии
    /// </summary>
    public void DeleteSeries(Series series)
    {
        // Deleting is refused while a build or batch runs, since those iterate over the series
        // list.
        if (_exeRequest)
        {
            return;
        }

        Refresh();
        // The colour returns to the front of the pool, so the next analog series reuses it.
        _colorsSeries.Insert(0, series.ColorSeries);
        SeriesList.Remove(series);
    }

    public void ChangeShowTimePicker()
    {
        IsShowTimePicker = !IsShowTimePicker;
    }

    #region Interval

    /// <summary>
    /// Шаг выборки: выбранный пользователем или рассчитанный автоматически по текущему интервалу.
    /// </summary>
    private int EffectiveStep => CustomStep == 0
        ? ScaleCalculate.GetActualStep((int)_timeSpan.TotalSeconds, IsLiveMode, IsAverageMode)
        : CustomStep;

    /// <summary>
    /// Допуск поиска точки для курсора — шаг выборки, не меньше секунды.
    /// </summary>
    public TimeSpan TrackPointTolerance => TimeSpan.FromSeconds(Math.Max(_actualStep, 1));

    /// <summary>
    /// Compares the current effective step with the last used one and records the new one; the
    /// caller rebuilds when it changed.
    /// </summary>
    private bool IsChangedStep()
    {
        int newStep = EffectiveStep;
        if (newStep != _actualStep)
        {
            _actualStep = newStep;
            return true;
        }

        return false;
    }

    private bool IsShiftRange()
    {
        // True when the visible range reaches before or after what the last build requested, for
        // example after panning left.
        return _actualDateStart < _requestDateStart || _actualDateEnd > _requestDateEnd;
    }

    /// <summary>
    /// Обновление границ текущего графика
    /// </summary>
    private void UpdateBorders()
    {
        DateEnd = _actualDateEnd;
        DateStart = _actualDateStart;
        // In the combined view analog series share the main axis, so only status series get their
        // own borders; in the split view every series does.
        if (!IsMultiSeriesMode)
        {
            foreach (var series in SeriesList)
            {
                if (series.IsStatus)
                {
                    if (series.DateEnd.CompareTo(_actualDateEnd) != 0)
                    {
                        series.DateEnd = _actualDateEnd;
                    }

                    if (series.DateStart.CompareTo(_actualDateStart) != 0)
                    {
                        series.DateStart = _actualDateStart;
                    }
                }
            }
        }
        else
        {
            foreach (var series in SeriesList)
            {
                if (series.DateEnd.CompareTo(_actualDateEnd) != 0)
                {
                    series.DateEnd = _actualDateEnd;
                }

                if (series.DateStart.CompareTo(_actualDateStart) != 0)
                {
                    series.DateStart = _actualDateStart;
                }
            }
        }

        NotifyStepCaption();
    }

    /// <summary>
    /// Изменение интервала времени, который будет отображен на экране.
    /// В онлайн-режиме серии предварительно очищаются и график перестраивается.
    /// </summary>
    public void OnChangeInterval(ChartTimeSpan interval)
    {
        // In live mode the series are cleared and rebuilt first, while _changeInterval makes any
        // running build and the live tick stand down.
        if (IsLiveMode)
        {
            _changeInterval = true;
            ClearSeries();
            ResetChart();
            UpdateBorders();
        }

        SetInterval(interval);
        _changeInterval = false;
    }

    /// <summary>
    /// Устанавливает интервал времени: диапазон показываемых графиков и
    /// соответствующий ему шаблон (<see cref="IntervalTemplate"/>).
    /// </summary>
    public void SetInterval(ChartTimeSpan interval)
    {
        // The right edge is now plus a lead in live mode, otherwise the next whole minute. At
        // 10:17:42 a plain LastHour gives 09:18:00 to 10:18:00; in live mode Last5Minutes has a 5
        // s lead and gives 10:12:47 to 10:17:47.
        DateTime now = DateTime.Now;
        if (_isLiveMode)
        {
            switch (interval)
            {
                case ChartTimeSpan.Last30Seconds:
                    _shiftLiveMode = 1;
                    break;
                case ChartTimeSpan.LastMinute:
                    _shiftLiveMode = 2;
                    break;
                case ChartTimeSpan.Last5Minutes:
                    _shiftLiveMode = 5;
                    break;
                case ChartTimeSpan.Last15Minutes:
                    _shiftLiveMode = 10;
                    break;
                case ChartTimeSpan.Last30Minutes:
                    _shiftLiveMode = 15;
                    break;
                case ChartTimeSpan.LastHour:
                    _shiftLiveMode = 30;
                    break;
                // Any other interval gets a two-second lead.
                default:
                    _shiftLiveMode = 2;
                    break;
            }

            now = now.AddSeconds(_shiftLiveMode);
        }
        else
        {
            now = now.StripSeconds().AddMinutes(1);
        }

        // Multi-day presets start at midnight, not at the rounded time.
        DateTime today = DateTime.Today;
        switch (interval)
        {
            case ChartTimeSpan.Last30Seconds:
                SetNewRange(now.AddSeconds(-30), now);
                break;
            case ChartTimeSpan.LastMinute:
                SetNewRange(now.AddMinutes(-1), now);
                break;
            case ChartTimeSpan.Last5Minutes:
                SetNewRange(now.AddMinutes(-5), now);
                break;
            case ChartTimeSpan.Last15Minutes:
                SetNewRange(now.AddMinutes(-15), now);
                break;
            case ChartTimeSpan.Last30Minutes:
                SetNewRange(now.AddMinutes(-30), now);
                break;
            case ChartTimeSpan.LastHour:
                SetNewRange(now.AddMinutes(-60), now);
                break;
            case ChartTimeSpan.Last6Hours:
                SetNewRange(now.AddHours(-6), now);
                break;
            case ChartTimeSpan.LastDay:
                SetNewRange(now.AddDays(-1), now);
                break;
            case ChartTimeSpan.Last3Days:
                // Last3Days runs from midnight three days back to now, so at 10:18 it covers three
                // days and eighteen minutes past ten hours.
                SetNewRange(today.AddDays(-3), now);
                break;
            case ChartTimeSpan.LastWeek:
                SetNewRange(today.AddDays(-7), now);
                break;
            case ChartTimeSpan.LastMonth:
                SetNewRange(today.AddMonths(-1), now);
                break;
            case ChartTimeSpan.CurrentHour:
                {
                    // The current hour is taken from the rounded right edge and shown whole, for
                    // example 10:00 to 11:00 at 10:17.
                    var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                    SetNewRange(hour, hour.AddHours(1));
                    break;
                }
            case ChartTimeSpan.PreviousHour:
                {
                    // The previous hour is the full hour before that one.
                    var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(-1);
                    SetNewRange(hour, hour.AddHours(1));
                    break;
                }
            // Today is the full day from midnight to the next midnight.
            case ChartTimeSpan.Today:
                SetNewRange(today, today.AddDays(1));
                break;
            case ChartTimeSpan.Yesterday:
                SetNewRange(today.AddDays(-1), today);
                break;
            case ChartTimeSpan.CurrentMonth:
                {
                    // Months run from their first day to the first day of the next month.
                    var month = new DateTime(today.Year, today.Month, 1);
                    SetNewRange(month, month.AddMonths(1));
                    break;
                }
            case ChartTimeSpan.PreviousMonth:
                {
                    var month = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
                    SetNewRange(month, month.AddMonths(1));
                    break;
                }
        }

        // The preset is stored for saving and becomes the template; the template setter reports
        // the matching label.
        _interval = interval;
        IntervalTemplate = interval;

    }

    /// <summary>
    /// Устанавливает границы текущего графика. Вне онлайн-режима очищает серии и перестраивает график.
    /// </summary>
    private void SetNewRange(DateTime start, DateTime end)
    {
        // Both ends are cut to whole seconds and stored directly in the fields, bypassing the
        // clamping of the public setters.
        DateTime wholeSecondStart = start.StripMilliSeconds();
        DateTime wholeSecondEnd = end.StripMilliSeconds();
        _actualDateStart = wholeSecondStart;
        _actualDateEnd = wholeSecondEnd;
        // Outside live mode a new range starts over with empty series and a fresh build; in live
        // mode the range only slides.
        if (!_isLiveMode)
        {
            ClearSeries();
            ResetChart();
        }

        // During a batch addition the borders are left for the caller to update.
        if (!_exeRequest)
        {
            UpdateBorders();
        }
    }

    /// <summary>
    /// Сброс текущего графика: сбрасывает масштаб, пересчитывает шаг, максимальный масштаб и формат оси и строит график заново
    /// </summary>
    private async void ResetChart()
    {
        // Starts a fresh build: marks it as the first pass, resets zoom, waits 100 ms, then
        // recomputes the step, maximum zoom and label format from the range length. The build runs
        // only if no other build consumed _firstBuild during the wait. It is async void, so
        // callers continue immediately.
        _firstBuild = true;
        ResetZoom();
        await Task.Delay(100);
        _actualStep = EffectiveStep;
        MaxZoom = ScaleCalculate.GetMaxZoom((int)_timeSpan.TotalMinutes);
        SetLabelFormat();
        if (_firstBuild)
        {
            await BuildChart();
        }
    }

    /// <summary>
    /// Сбрасывает масштаб графика
    /// </summary>
    private void ResetZoom()
    {
        // Zoom 1 with no pan shows the full range on the main chart and on each series.
        Size one = new(1, 1);
        Point zero = new(0, 0);
        ZoomMain = one;
        PosMain = zero;

        foreach (var series in SeriesList)
        {
            series.Zoom = one;
            series.PanOffset = zero;
        }
    }

    public void ChangeSeries(SelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Публичный метод для обработки события обновления таблицы графика.
    /// Сохраняет координаты отображаемой области графика.
    /// </summary>
    /// <param name="e">Новый диапазон</param>
    public async Task ChangeActualRangeMain(DateTimeRangeChangedEventArgs e)
    {
        // Handles a range change of the combined chart: the visible range takes the new values,
        // status series follow the main zoom and pan, and a build starts when the step changed,
        // the range left the loaded one or live mode is on. A zero or negative range is ignored.
        _actualDateStart = e.NewRange.Minimum;
        _actualDateEnd = e.NewRange.Maximum;

        foreach (var series in SeriesList)
        {
            if (series.IsStatus)
            {
                series.Zoom = ZoomMain;
                series.PanOffset = PosMain;
            }
        }

        if (_timeSpan.TotalMilliseconds <= 0.0)
        {
            return;
        }

        SetLabelFormat();

        Refresh();
        // During a build or batch only the display is refreshed.
        if (_exeRequest)
        {
            return;
        }

        // IsChangedStep records the new step as a side effect; short-circuiting skips the other
        // tests once it is true.
        if (IsChangedStep() || IsShiftRange() || IsLiveMode)
        {
            await BuildChart();
        }
    }

    /// <summary>
    /// Метод обрабатывает события параметров добавленных пользователем.
    /// Обновляет графики, подгоняет масштаб, задает формат отображения оси времени.
    /// </summary>
    /// <param name="e">Новый диапазон</param>
    /// <param name="series">Отображаемые данные</param>
    public async Task ChangeActualRangeStat(DateTimeRangeChangedEventArgs e, Series series)
    {
        // Handles a range change of a status chart. In the split view every other series copies
        // its zoom and pan; in the combined view only the other status series do, and the main
        // chart follows as well.
        _actualDateStart = e.NewRange.Minimum;
        _actualDateEnd = e.NewRange.Maximum;
        if (IsMultiSeriesMode)
        {
            foreach (var item in SeriesList)
            {
                if (item != series)
                {
                    item.Zoom = series.Zoom;
                    item.PanOffset = series.PanOffset;
                }
            }
        }
        else
        {
            foreach (var item in SeriesList)
            {
                if (item.IsStatus && item != series)
                {
                    item.Zoom = series.Zoom;
                    item.PanOffset = series.PanOffset;
                }
            }

            ZoomMain = series.Zoom;
            PosMain = series.PanOffset;
        }

        // A zero or negative range is ignored.
        if (_timeSpan.TotalMilliseconds <= 0.0)
        {
            return;
        }

        SetLabelFormat();

        Refresh();
        if (_exeRequest)
        {
            return;
        }

        if (IsChangedStep() || IsShiftRange() || IsLiveMode)
        {
            await BuildChart();
        }
    }

    /// <summary>
    /// Метод обрабатывает события параметров добавленных пользователем.
    /// Обновляет графики, подгоняет масштаб, задает формат отображения оси времени.
    /// </summary>
    /// <param name="e">Новый диапазон</param>
    /// <param name="series">Отображаемые данные</param>
    public async Task ChangeActualRange(DateTimeRangeChangedEventArgs e, Series series)
    {
        // Handles a range change of a split analog chart: every other series copies its zoom and
        // pan, then the same rebuild rules as for the main chart apply.
        _actualDateStart = e.NewRange.Minimum;
        _actualDateEnd = e.NewRange.Maximum;
        foreach (var item in SeriesList)
        {
            if (item != series)
            {
                item.Zoom = series.Zoom;
                item.PanOffset = series.PanOffset;
            }
        }

        // Here the label format is updated before the range check, unlike in the other two
        // handlers.
        SetLabelFormat();
        if (_timeSpan.TotalMilliseconds <= 0.0)
        {
            return;
        }

        Refresh();
        if (_exeRequest)
        {
            return;
        }

        if (IsChangedStep() || IsShiftRange() || IsLiveMode)
        {
            await BuildChart();
        }
    }

    /// <summary>
    /// Очистить серию
    /// </summary>
    private void ClearSeries()
    {
        if (SeriesList.Count > 0)
        {
            foreach (var series in SeriesList)
            {
                series.Clear(_actualDateStart);
            }
        }
    }

    /// <summary>
    /// Задает формат отображения оси графиков: интервал засечек и строку формата даты/времени засечек.
    /// Тем самым регулируется частота отображения засечек на оси X.
    /// </summary>
    private void SetLabelFormat()
    {
        if (SeriesList.Count == 0)
            return;

        // Zoom width of the shown chart: the main zoom in the combined view, the first series'
        // zoom in the split view.
        double width = !IsMultiSeriesMode ? ZoomMain.Width : multiZoom.Width;

        // The label format depends only on the range length in whole minutes.
        var newLabelFormat = ScaleCalculate.GetLabelFormat((int)_timeSpan.TotalMinutes);
        int newLabelInterval = 1;
        // Below a zoom of 1.1 the chart is practically unzoomed, so labels are thinned by an
        // interval from the range length; when zoomed in every label is shown.
        if (width < 1.1)
            newLabelInterval = ScaleCalculate.GetLabelInterval((int)_timeSpan.TotalMinutes);

        LabelFormat = newLabelFormat;
        Interval = newLabelInterval;

        foreach (var series in SeriesList)
        {
            series.Interval = newLabelInterval;
            series.LabelFormat = newLabelFormat;
        }
    }

    /// <summary>
    /// Подготовка перед отправкой запросов
    /// </summary>
    private void BeforeRequest()
    {
        // Marks the build as running before anything else, so concurrent BuildChart calls queue.
        _exeRequest = true;
        if (!IsLiveMode)
        {
            // The busy indicator and the stop-button timer are used only for unzoomed loads.
            if (ZoomMain.Width < 1.1 || multiZoom.Width < 1.1)
            {
                IsBusy = true;
                _requestTimer.StartTimer(LimitZoom);
            }
            // Step changes and series deletion are locked for the duration of the build.
            EnableChangeChart = false;
            foreach (var srs in SeriesList)
            {
                srs.IsDeleteEnable = false;
            }
        }

        // The step list is refreshed for the current range, keeping the chosen step when still
        // valid.
        LoadSteps();
        //в онлайне используется первый шаг из списка независимо от выбранного режима данных
        if (IsLiveMode)
        {
            var oldStepsReloading = _stepsReloading;
            _stepsReloading = true;
            try
            {
                // The guard keeps this assignment from starting a nested build.
                StepName = ScaleCalculate.customStepsFull.Keys.First();
                SyncCustomStep();
            }
            finally
            {
                _stepsReloading = oldStepsReloading;
            }
        }

        Refresh();
    }

    /// <summary>
    /// Действия после завершения запроса
    /// </summary>
    private void AfterRequest()
    {
        // Undoes BeforeRequest: timer and stop button off, controls and deletion back on, busy
        // flag cleared.
        _requestTimer.StopTimer();
        IsButtonStopVisible = false;
        EnableChangeChart = true;
        _exeRequest = false;
        IsBusy = false;
        foreach (var srs in SeriesList)
        {
            // Min/max bands are recalculated from the points just loaded.
            srs.ApplyMinMax();
            srs.IsDeleteEnable = true;
        }

        Refresh();
        // A build requested during this one starts now; it is not awaited.
        if (_newRequest)
        {
            _newRequest = false;
            _ = BuildChart();
        }
    }

    /// <summary>
    /// Loads all series for the visible range. Each pass requests every series, per day when the
    /// range is split, and appends the results; the pass repeats when a newer request arrived
    /// during it or the visible range moved outside the requested one. Stop, a live interval change
    /// or the point limit end the build early, and AfterRequest runs at the end.
    /// </summary>
    private async Task BuildChart()
    {
        IReadOnlyCollection<ITmAnalogRetro>? points;
        // While another build runs this call only queues a rebuild.
        if (_exeRequest)
        {
            _newRequest = true;
            return;
        }

        try
        {
            // A start after the end is reported and nothing is requested; AfterRequest still runs
            // in the finally block.
            if (_actualDateStart.CompareTo(_actualDateEnd) > 0)
            {
                ShowToastError("Некорректно введен временной интервал!");
                return;
            }

            // The whole build is timed and logged at Debug level.
            using (Logger.OperationAt(LogEventLevel.Debug).Time("graph"))
            {
                bool restartBuild;
                do
                {
                    restartBuild = false;
                    BeforeRequest();
                    // The step is fixed for the pass so every chunk and series uses the same one.
                    var actualStep = EffectiveStep;
                    _actualStep = actualStep;
                    Refresh();
                    points = null;
                    bool splitByDays = true;
                    // The requested range is remembered for IsShiftRange and for the status lines.
                    _requestDateStart = _actualDateStart;
                    _requestDateEnd = _actualDateEnd;
                    // Zoomed-in charts load the range in one piece.
                    if ((ZoomMain.Width >= 1.1) || (multiZoom.Width >= 1.1))
                    {
                        splitByDays = false;
                    }

                    var tempDateStart = _requestDateStart;
                    var tempDateEnd = _requestDateEnd;
                    var countDays = 1;
                    // Splitting by days also needs a non-live chart and the first pass after
                    // ResetChart; the flag is consumed here, so later passes load in one piece.
                    splitByDays = splitByDays && !IsLiveMode && _firstBuild;
                    _firstBuild = false;
                    if (splitByDays)
                    {
                        // An end exactly at midnight is pulled back one second so the next day is
                        // not counted: Today, 00:00 to 00:00, becomes 00:00 to 23:59:59 and one
                        // day.
                        if (tempDateEnd == tempDateEnd.Date)
                        {
                            tempDateEnd = tempDateEnd.AddSeconds(-1);
                        }

                        // Days touched by the range, counting both ends: from midnight three days
                        // back to 10:18 today gives 3 + 1 = 4 chunks, the first ending at 23:59:59
                        // of its day.
                        countDays = ((int)Math.Ceiling((tempDateEnd.Date - tempDateStart.Date).TotalDays)) + 1;
                        if (countDays > 1)
                        {
                            tempDateEnd = tempDateStart.Date.AddDays(1).AddSeconds(-1);
                        }
                    }

                    // Time of the build cut to whole seconds; the CSV export writes no data past
                    // it.
                    buildChartTime = DateTime.Now.StripMilliSeconds();

                    // Progress added per series per day on a 10000 scale, for example 10000 / (4
                    // days × 3 series) = 833. With two or fewer requests the progress stays 0.
                    int prstep = 0;
                    if ((countDays * SeriesList.Count) > 2)
                    {
                        prstep = 10000 / (countDays * SeriesList.Count);
                    }

                    Progress = 0;
                    _pointsOnChart = 0;
                    for (int i = 1; i <= countDays; i++)
                    {
                        // Each later chunk starts at the next midnight and ends a second before
                        // the following one, clipped to the requested end.
                        if (splitByDays && countDays > 1 && i > 1)
                        {
                            tempDateStart = tempDateStart.Date.AddDays(1);
                            tempDateEnd = tempDateStart.AddDays(1).AddSeconds(-1);
                            if (tempDateEnd > _requestDateEnd)
                            {
                                tempDateEnd = _requestDateEnd;
                            }
                        }

                        foreach (var series in SeriesList)
                        {
                            // Only analog series query the archives here; status series are
                            // handled further down.
                            if (series.TmTag is TmAnalog tmAnalog)
                            {
                                switch (ChartSourceType)
                                {
                                    case ChartSourceType.ImpulseArchive:
                                        if (IsInstantValuesMode)
                                        {
                                            //мгновенные значения запрашиваются без шага
                                            points = await _api.GetImpulseArchiveInstant(tmAnalog,
                                                new TmAnalogRetroFilter(tempDateStart, tempDateEnd));
                                        }
                                        else if (IsAverageMode)
                                        {
                                            // Averages are requested with the step as averaging
                                            // period.
                                            var imp = new TmAnalogRetroFilter(tempDateStart, tempDateEnd, actualStep);
                                            points = await _api.GetImpulseArchiveAverage(tmAnalog, imp);
                                        }
                                        else
                                        {
                                            //срезы с заданным шагом
                                            var imp = new TmAnalogRetroFilter(tempDateStart, tempDateEnd, actualStep);
                                            points = await _api.GetImpulseArchiveSlices(tmAnalog, imp);
                                        }
                                        break;
                                    case ChartSourceType.Retrospective:
                                        // Retrospective requests start at a whole minute; the
                                        // chunk start stays stripped for the series that follow.
                                        tempDateStart = tempDateStart.StripSeconds();

                                        if (RetroList.Count == 0)
                                        {
                                            ShowToastError("Ретроспективы отсутствуют");
                                        }
                                        else
                                        {
                                            // A specific retrospective's period overrides the
                                            // computed step; period 0, the catch-all entry, uses
                                            // the computed step.
                                            var retroStep = _retroStep > 0 ? _retroStep : actualStep;
                                            var filter = new TmAnalogRetroFilter(tempDateStart, tempDateEnd, retroStep);
                                            points = await _api.GetAnalogRetro(tmAnalog, filter, _retroNum);
                                        }
                                        break;
                                }
                            }

                            Progress += prstep;
                            // Stop: the flag is cleared and the build leaves; the finally block
                            // still runs AfterRequest.
                            if (stopRequest)
                            {
                                stopRequest = false;
                                return;
                            }

                            // A newer request restarts the whole pass with the current range
                            // instead of being run later.
                            if (_newRequest)
                            {
                                _newRequest = false;
                                restartBuild = true;
                                break;
                            }

                            // A live interval change abandons this build; the reset started by
                            // OnChangeInterval builds again.
                            if (_changeInterval)
                            {
                                return;
                            }

                            // In live mode after the first pass, lastPoint is the latest time
                            // already shown in Points or PointsLive; fetched points up to it
                            // extend the history and later ones form the live tail. Otherwise it
                            // stays MaxValue and everything counts as history.
                            DateTime lastPoint = DateTime.MaxValue;
                            if (IsLiveMode && !firstStepLiveMode)
                            {
                                if (!series.Points.IsNullOrEmpty())
                                {
                                    lastPoint = series.Points.Last().Time;
                                }

                                if (!series.PointsLive.IsNullOrEmpty())
                                {
                                    if (series.PointsLive.Last().Time.CompareTo(lastPoint) > 0)
                                    {
                                        lastPoint = series.PointsLive.Last().Time;
                                    }
                                }
                            }

                            if (!series.IsStatus)
                            {
                                // The first chunk replaces the series' data; later chunks append
                                // to it.
                                if (i == 1)
                                    series.Clear(_actualDateStart);

                                if (!points.IsNullOrEmpty())
                                {
                                    // Over the point limit all series have been cleared and the
                                    // build ends.
                                    if (!CheckLimitPoints(points!.Count))
                                    {
                                        return;
                                    }

                                    AnalogPointsBuild build;
                                    try
                                    {
                                        // Large results are turned into points on a thread-pool
                                        // thread; BuildAnalogPoints touches no series, and the
                                        // series collections are filled after the await.
                                        if (points.Count > PointsBuildingOffloadThreshold)
                                        {
                                            build = await Task.Run(() => BuildAnalogPoints(points!, IsLiveMode, IsAverageMode, lastPoint, actualStep));
                                        }
                                        else
                                        {
                                            build = BuildAnalogPoints(points, IsLiveMode, IsAverageMode, lastPoint, actualStep);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The error is shown and rethrown, so the build ends after
                                        // the finally block runs AfterRequest.
                                        ShowToastError(ex.Message);
                                        throw;
                                    }

                                    // An unreliable run left open by the previous chunk is cut by
                                    // a NaN on its last point.
                                    if (build.BreakPreviousInvalid && !series.PointsInvalid.IsNullOrEmpty())
                                    {
                                        series.PointsInvalid.Last().Value = double.NaN;
                                    }

                                    series.Points.AddRange(build.Points);
                                    series.PointsMax.AddRange(build.Max);
                                    series.PointsMin.AddRange(build.Min);
                                    series.PointsInvalid.AddRange(build.Invalid);
                                    series.PointsLive.AddRange(build.Live);
                                    // Only live builds produce a current value for the label.
                                    if (build.HasCurrentValue)
                                    {
                                        series.CurrentValue = build.CurrentValue!;
                                        series.CurrentValueTime = build.CurrentValueTime!;
                                        series.IsVisibleCurrentValue = true;
                                    }
                                }
                            }
                            else if (series.IsStatus)
                            {
                                try
                                {
                                    // Only status-change events of this one address are requested.
                                    var filter = new TmEventFilter(tempDateStart, tempDateEnd)
                                    {
                                        Types = TmEventTypes.StatusChange
                                    };
                                    filter.AddTmAddr(series.TmTag.TmAddr);
                                    // period is this chunk's length and realPeriod the whole
                                    // request's length, both in whole minutes.
                                    var period = (int)(tempDateEnd - tempDateStart).TotalMinutes;
                                    var realPeriod = (int)(_requestDateEnd - _requestDateStart).TotalMinutes;
                                    //события запрашиваются частями по stepReq минут: так не нужно выгружать
                                    //сразу весь интервал с большим числом сообщений и построение можно остановить;
                                    //чем длиннее интервал, тем больше шаг запроса
                                    DateTime start = tempDateStart;
                                    // The window size grows with the whole range: up to an hour 1
                                    // minute, up to a day 5, up to three days 15, beyond that 30.
                                    // Today uses 5-minute windows: its chunk of 1439 minutes gives
                                    // 1439 / 5 = 287, so windows 0 to 287.
                                    int stepReq = 1;
                                    if (realPeriod > 60)
                                    {
                                        stepReq = 5;
                                    }

                                    if (realPeriod > 24 * 60)
                                    {
                                        stepReq = 15;
                                    }

                                    if (realPeriod > 3 * 24 * 60)
                                    {
                                        stepReq = 30;
                                    }

                                    int minPerInterval = period / stepReq;
                                    // Live builds make one request from the last plotted point
                                    // onward; the first live load shows the busy indicator.
                                    if (IsLiveMode)
                                    {
                                        if (!series.Points.IsNullOrEmpty() || _changeInterval)
                                        {
                                            filter.StartTime = series.Points.Last().Time;
                                        }
                                        else
                                        {
                                            IsBusy = true;
                                            EnableChangeChart = false;
                                        }

                                        // A single window, so the loop below runs once.
                                        minPerInterval = 0;
                                        if (!series.PointsLive.IsNullOrEmpty())
                                        {
                                            // The live tail is rebuilt at the end of this pass.
                                            series.PointsLive.Clear();
                                        }
                                    }
                                    else
                                    {
                                        // Outside live mode the first chunk replaces the series'
                                        // data.
                                        if (i == 1)
                                            series.Clear(_actualDateStart);
                                    }

                                    //чтобы было видно первую точку на коротких интервалах
                                    if (realPeriod <= 180)
                                    {
                                        // For ranges up to three hours, such as the last hour, the
                                        // first window starts a minute early.
                                        start = start.AddMinutes(-1);
                                    }

                                    IReadOnlyCollection<TmEvent>? statusPoints = null;
                                    // Current time one second back, in whole seconds, marks where
                                    // the status line is extended to.
                                    var now = DateTime.Now.AddSeconds(-1).StripMilliSeconds();
                                    // -1 means the previous state is not known yet; firstPoint
                                    // allows one seed point at the range start.
                                    var prevStatus = -1;
                                    var firstPoint = true;

                                    bool inInvalidRun = false;
                                    bool isInvalid;
                                    // Window k covers start + k·stepReq to start + (k+1)·stepReq
                                    // minutes; with 5-minute windows, window 2 is 10 to 15 minutes
                                    // after the start.
                                    for (int k = 0; k <= minPerInterval; k++)
                                    {
                                        if (!IsLiveMode)
                                        {
                                            filter.StartTime = start.AddMinutes(k * stepReq);
                                            filter.EndTime = start.AddMinutes(k * stepReq + stepReq);
                                        }

                                        statusPoints = await _api.GetEventsArchive(filter);
                                        // Each window's events count toward the point limit.
                                        if (!statusPoints.IsNullOrEmpty() && !CheckLimitPoints(statusPoints!.Count))
                                        {
                                            return;
                                        }

                                        if (stopRequest)
                                        {
                                            stopRequest = false;
                                            return;
                                        }

                                        // A newer request leaves the window loop; restartBuild
                                        // then leaves the series, day and pass loops too.
                                        if (_newRequest)
                                        {
                                            _newRequest = false;
                                            restartBuild = true;
                                            break;
                                        }

                                        foreach (var point in statusPoints!)
                                        {
                                            // Events without a status change are skipped.
                                            if (point.ChangedStatus != null)
                                            {
                                                if (!series.Points.IsNullOrEmpty())
                                                {
                                                    // The last plotted state wins over the tracked one,
                                                    // so states continue across windows and chunks.
                                                    prevStatus = (int)series.Points.Last().Value;
                                                }

                                                int status = !point.ChangedStatus.IsOn ? 0 : 1;
                                                // Only real changes are drawn, as a vertical step: a
                                                // change from 0 to 1 at 10:05 adds (10:05, 0) and
                                                // then (10:05, 1).
                                                if (status != prevStatus)
                                                {
                                                    var time = point.Time!.Value;
                                                    // For the first change after the range start on an
                                                    // empty series, a point with the new state is placed
                                                    // at the range start so the line begins at the left
                                                    // edge.
                                                    if ((time > _requestDateStart) && firstPoint)
                                                    {
                                                        firstPoint = false;
                                                        if (series.Points.IsNullOrEmpty())
                                                        {
                                                            series.Points.Add(new ChartPointW(_requestDateStart,
                                                                status, point.ChangedStatus.IsInvalid));
                                                        }
                                                    }

                                                    // Without a known previous state no step-down point
                                                    // is drawn.
                                                    if (prevStatus != -1)
                                                    {
                                                        series.Points.Add(new ChartPointW(time, prevStatus,
                                                            point.ChangedStatus.IsInvalid));
                                                    }

                                                    series.Points.Add(new ChartPointW(time, status,
                                                        point.ChangedStatus.IsInvalid));

                                                    if (IsLiveMode)
                                                    {
                                                        series.CurrentValue = "Состояние: " + status.ToString();
                                                        series.CurrentValueTime = time.ToString("dd.MM.yyyy HH:mm:ss");
                                                        series.IsVisibleCurrentValue = true;
                                                    }


                                                    // Unreliable stretches are copied into PointsInvalid
                                                    // as their own step line; a NaN on its last point
                                                    // ends the stretch once a reliable change arrives.
                                                    isInvalid = point.ChangedStatus.IsInvalid;
                                                    //недостоверный участок обрывается на первой достоверной смене состояния
                                                    if (inInvalidRun && !isInvalid)
                                                    {
                                                        series.PointsInvalid.Last().Value = double.NaN;
                                                    }

                                                    inInvalidRun = isInvalid;
                                                    if (inInvalidRun)
                                                    {
                                                        if (prevStatus != -1)
                                                        {
                                                            series.PointsInvalid.Add(new ChartPointW(time, prevStatus, false));
                                                        }

                                                        series.PointsInvalid.Add(new ChartPointW(time, status, false));
                                                    }
                                                }

                                                // The tracked state follows every status event,
                                                // whether drawn or not.
                                                prevStatus = status;
                                            }
                                        }
                                    }

                                    // A restart requested inside the window loop ends this series
                                    // and the loops above.
                                    if (restartBuild)
                                    {
                                        break;
                                    }

                                    //если интервал запроса включает реальное текущее время
                                    if (_requestDateEnd > now)
                                    {
                                        // The current state is asked for directly; any nonzero
                                        // answer counts as 1.
                                        var itemAddr = series.TmTag.TmAddr;
                                        int status = await _api.GetStatus(itemAddr.Ch, itemAddr.Rtu, itemAddr.Point) == 0 ? 0 : 1;
                                        //линия состояния продлевается до текущего момента;
                                        //если событий нет, линия строится по текущему состоянию на всем интервале
                                        if (series.Points.IsNullOrEmpty())
                                        {
                                            // With no events the whole range is drawn at the
                                            // current state, and continue moves to the next
                                            // series, with the finally block still run.
                                            series.Points.Add(new ChartPointW(_requestDateStart, status, false));
                                            series.Points.Add(new ChartPointW(now, status, false));
                                            series.PointsLive.Add(new ChartPointW(now, status, false));
                                            continue;
                                        }

                                        // Otherwise the last state is extended as a flat line up
                                        // to now, and that point also forms the live tail.
                                        if (series.Points.Last().Time < now)
                                        {
                                            double prStatus = series.Points.Last().Value;
                                            series.Points.Add(new ChartPointW(now, prStatus, false));
                                            series.PointsLive.Add(new ChartPointW(now, prStatus, false));
                                        }
                                    }
                                }
                                finally
                                {
                                    // Runs for each status series on every exit path, including
                                    // early returns.
                                    IsBusy = false;
                                    EnableChangeChart = true;
                                }
                            }
                        }

                        // Leaves the day loop when a restart is pending.
                        if (restartBuild)
                        {
                            break;
                        }
                    }

                    // continue jumps to the loop condition, which repeats the pass because
                    // restartBuild is set.
                    if (restartBuild)
                    {
                        continue;
                    }

                    // After the first complete live pass, later passes split history and live
                    // tail.
                    if (firstStepLiveMode)
                    {
                        firstStepLiveMode = false;
                    }

                    Refresh();
                    // Yields once before the loop condition checks whether the visible range moved
                    // outside the requested one.
                    await Task.Delay(1);
                    IsBusy = false;
                } while (restartBuild || IsShiftRange());
            }
        }
        finally
        {
            // Runs on every exit, also after errors and early returns, so the controls are
            // unlocked and a queued rebuild starts.
            AfterRequest();
            IsBusy = false;
        }
    }

    /// <summary>
    /// Проверяет было ли достигнуто максимальное кол-во точек.
    /// C ростом точек на экране ухудшается производительность панели
    /// </summary>
    /// <param name="counts">Число точек, полученных запросом</param>
    /// <returns>false, если лимит точек превышен</returns>
    private bool CheckLimitPoints(int counts)
    {
        // Adds this result to the running total of the pass; BuildChart resets the total at the
        // start of each pass. Above the limit every series, its dummy points included, is cleared,
        // the total is reset and a toast explains the choices.
        _pointsOnChart += counts;
        if (_pointsOnChart > LimitCountPoints)
        {
            foreach (var series in SeriesList)
            {
                series.PointsDummy.Clear();
                series.Clear(_actualDateStart);
            }

            _pointsOnChart = 0;
            ShowToastError("Слишком большое число значений." + Environment.NewLine + "Уменьшите диапазон, увеличьте шаг или выберите другой вид данных");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Результат построения точек аналоговой серии: основные точки, серии max/min,
    /// недостоверные участки и точки онлайн-режима. Может строиться вне UI-потока,
    /// поэтому коллекции серии заполняет вызывающий код.
    /// </summary>
    private sealed class AnalogPointsBuild
    {
        public List<ChartPointW> Points { get; } = [];
        public List<ChartPointW> Max { get; } = [];
        public List<ChartPointW> Min { get; } = [];
        public List<ChartPointW> Invalid { get; } = [];
        public List<ChartPointW> Live { get; } = [];

        /// <summary>
        /// Недостоверный участок, начатый ранее, должен оборваться перед
        /// первой достоверной точкой этого результата.
        /// </summary>
        public bool BreakPreviousInvalid { get; set; }

        /// <summary>
        /// Set when at least one point fell into the live tail; CurrentValue and CurrentValueTime
        /// then hold the last such point.
        /// </summary>
        public bool HasCurrentValue { get; set; }
        public string? CurrentValue { get; set; }
        public string? CurrentValueTime { get; set; }
    }

    /// <summary>
    /// Строит точки аналоговой серии из результатов запроса, не затрагивая состояние серии.
    /// Значения с модулем не меньше 1e12 пропускаются.
    /// </summary>
    private static AnalogPointsBuild BuildAnalogPoints(IReadOnlyCollection<ITmAnalogRetro> points, bool isLiveMode, bool isAverageMode, DateTime lastPoint, int actualStep)
    {
        // Walks the points once, sorting each into history, live tail and unreliable runs; the
        // unreliable state carries from point to point.
        var build = new AnalogPointsBuild();
        bool inInvalidRun = false;
        foreach (var point in points)
        {
            if (Math.Abs(point.Value) >= 1.0E+12)
            {
                continue;
            }

            // History takes every point outside live mode, and in live mode only points at or
            // before lastPoint.
            if (!isLiveMode || lastPoint.CompareTo(point.Time) >= 0)
            {
                if (isAverageMode)
                {
                    // In average mode each point carries min and max values, plotted at the same
                    // shifted time as the average.
                    var averagePoint = (TmAnalogImpulseArchiveAverage)point;
                    // Averages are drawn at the start of their period: the time minus the step in
                    // whole minutes, so a 300-second step moves 10:05 to 10:00, while steps under
                    // 60 seconds give no shift.
                    var newDate = averagePoint.Time.AddMinutes(-actualStep / 60);
                    build.Points.Add(new ChartPointW(newDate, point.Value, point.IsUnreliable));
                    build.Max.Add(new ChartPointW(newDate, averagePoint.MaxValue));
                    build.Min.Add(new ChartPointW(newDate, averagePoint.MinValue));
                }
                else
                {
                    build.Points.Add(new ChartPointW(point.Time, point.Value, point.IsUnreliable));
                }
            }

            // The live tail takes points at or after lastPoint, so a point exactly at lastPoint
            // goes into both lists; the last such point becomes the current value.
            if (isLiveMode && lastPoint.CompareTo(point.Time) <= 0)
            {
                build.Live.Add(new ChartPointW(point.Time, point.Value));
                build.HasCurrentValue = true;
                build.CurrentValue = point.Value.ToString();
                build.CurrentValueTime = point.Time.ToString("dd.MM.yyyy HH:mm:ss");
            }

            // The first reliable point after an unreliable run cuts the run with a NaN on its last
            // point; if the run started in an earlier result, the caller is told to cut it
            // instead.
            bool isUnreliable = point.IsUnreliable;
            if (inInvalidRun && !isUnreliable)
            {
                //недостоверный участок обрывается перед первой достоверной точкой
                if (build.Invalid.Count > 0)
                {
                    build.Invalid[build.Invalid.Count - 1].Value = double.NaN;
                }
                else
                {
                    build.BreakPreviousInvalid = true;
                }
            }

            inInvalidRun = isUnreliable;
            if (inInvalidRun)
            {
                // Unreliable points are copied into their own line without the unreliable flag.
                build.Invalid.Add(new ChartPointW(point.Time, point.Value));
            }
        }

        return build;
    }

    /// <summary>
    /// Called by the live loop every second. Outside builds and interval changes it slides the live
    /// range so that it keeps its length and ends at now plus the live lead; ranges of an hour or
    /// more move only on every fifth call.
    /// </summary>
    public async Task Update()
    {
        if (_exeRequest || _changeInterval)
        {
            return;
        }

        if (IsLiveMode)
        {
            TimeSpan timeSpan = _actualDateEnd - _actualDateStart;
            if (timeSpan.TotalHours >= 1.0)
            {
                _countTimer++;
                if (_countTimer < 5)
                {
                    return;
                }

                _countTimer = 0;
            }

            DateTime now = DateTime.Now.AddSeconds(_shiftLiveMode);
            DateTime start = now - timeSpan;
            // In live mode SetNewRange only moves the borders; the series are not cleared here.
            SetNewRange(start, now);
        }
    }

    #endregion

    #region CustomTools

    /// <summary>
    /// Tool bar for the workspace, built from this document.
    /// </summary>
    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new SimpleGraphTools(this);

    #endregion

    #region ContextMenu

    /// <summary>
    /// Builds the tool menu from the current state on every call; the radio hooks ignore
    /// unchecking, so only the newly checked item changes the state.
    /// </summary>
    public override IList<ItemBase> CollectToolMenu()
    {
        var chartSourceRadios = new RadioGroupItem
        {
            DisplayName = "Тип архива",
        }.AddItem("Импульс-архив", ChartSourceType == ChartSourceType.ImpulseArchive)
        .SetIsCheckedChangedHook(isChecked =>
        {
            if (!isChecked) return;
            ChartSourceType = ChartSourceType.ImpulseArchive;
        })
        .RadioGroup
        .AddItem("Ретроспектива", ChartSourceType == ChartSourceType.Retrospective)
        .SetIsCheckedChangedHook(isChecked =>
        {
            if (!isChecked) return;
            ChartSourceType = ChartSourceType.Retrospective;
        })
        .RadioGroup;

        return [
            new CheckableItem() { DisplayName = "Табличный вид", IsChecked = IsTableVisible, CoerceInputHook = (isChecked) =>
            {
                // Hooks return the value actually set, so the menu shows what the property
                // accepted.
                IsTableVisible = isChecked;
                return IsTableVisible;
            }},

            new RadioGroupItem { DisplayName = "Вид графика" }
            .AddItem("Раздельный",  IsMultiSeriesMode).SetIsCheckedChangedHook(isChecked =>
            {
                if (!isChecked) return;
                IsMultiSeriesMode = true;
            })
            .RadioGroup
            .AddItem("Совмещенный", !IsMultiSeriesMode).SetIsCheckedChangedHook(isChecked =>
            {
                if (!isChecked) return;
                IsMultiSeriesMode = false;
            })
            .RadioGroup,

            new SeparatorItem(),
            
            chartSourceRadios,

            new SeparatorItem(),

            new CheckableItem { DisplayName = "Отображать технические параметры", IsChecked = IsTechParamsVisible, CoerceInputHook = (isChecked) =>
            {
                IsTechParamsVisible = isChecked;
                return IsTechParamsVisible;
            }},

            new CheckableItem { DisplayName = "Отображать все точки серии", IsChecked = IsPointsVisible, CoerceInputHook = (isChecked) =>
            {
                IsPointsVisible = isChecked;
                return IsPointsVisible;
            }},

            new SeparatorItem(),

            new CommandItem { DisplayName = "Экспорт в XLSX",   Command = ExportToXLSCommand, BelbenoGlyph = 'b',  IsEnabled = SeriesList.Count > 0},
            new CommandItem { DisplayName = "Экспорт в PNG",    Command = ExportToPNGCommand, BelbenoGlyph = 'b',  IsEnabled = SeriesList.Count > 0},
            new CommandItem { DisplayName = "Экспорт в формате ОПРЧ",    Command = ExportToCSVCommand, BelbenoGlyph = 'b',  IsEnabled = SeriesList.Count > 0},
        ];
    }

    #endregion

    #region Export

    /// <summary>
    /// Сохраняет данные графика в zip из csv-файлов: для каждой серии, кроме первой, посекундно
    /// записываются время (UTC), значение первой серии и значение серии на этот момент.
    /// </summary>
    public void ExportToCSV()
    {
        // The range start stamps both the file names and the work folder.
        string dir = _actualDateStart.ToString("yyyyMMdd.HHmmss");
        string fileName = DisplayName + "." + dir;

        if (!_infr.TryGetSaveFileName("zip", "Zip|*.zip", fileName, out var newFile))
        {
            return;
        }

        IsBusy = true;
        try
        {
            // The work folder is created from the chosen file's name alone, so it is placed in the
            // current directory rather than next to the zip.
            var outputDirectory = Directory.CreateDirectory(Path.GetFileNameWithoutExtension(newFile));

            //по одному csv на каждую серию, кроме первой
            var csvBuilder = new StringBuilder[SeriesList.Count - 1];
            //текущая позиция в точках каждой серии
            var positions = Enumerable.Repeat(0, SeriesList.Count).ToArray();
            // Walks the range second by second with one cursor per series.
            var dateTime = _actualDateStart;
            double totalSeconds = (_actualDateEnd - dateTime).TotalSeconds;
            //данные есть только до момента построения графика
            if (_actualDateEnd > buildChartTime)
                totalSeconds = (buildChartTime - dateTime).TotalSeconds;

            // Each second becomes one row in each file: a one-hour range gives 3600 rows per file.
            for (int second = 0; second < totalSeconds; ++second)
            {
                var timeFrame = dateTime.AddSeconds(second);

                var firstPoints = SeriesList[0].Points;
                double firstValue = 0.0;
                // Value of the first series at this second: the point exactly at this second,
                // advancing the cursor; else the previous point's value; 0 before the first point.
                // Once the cursor reaches the last point, that last value is written for every
                // remaining second.
                if (firstPoints.Count - 1 <= positions[0])
                {
                    if (firstPoints.Count > 0)
                        firstValue = firstPoints[firstPoints.Count - 1].Value;
                }
                else if (DateTime.Compare(firstPoints[positions[0]].Time, timeFrame) == 0)
                {
                    firstValue = firstPoints[positions[0]].Value;
                    positions[0]++;
                }
                else if (positions[0] > 0)
                    firstValue = firstPoints[positions[0] - 1].Value;

                // The other series use the same rule with their own cursors.
                for (int index = 1; index < SeriesList.Count; ++index)
                {
                    var seriesPoints = SeriesList[index].Points;
                    double value = 0.0;
                    if (seriesPoints.Count - 1 <= positions[index])
                    {
                        if (seriesPoints.Count > 0)
                            value = seriesPoints[seriesPoints.Count - 1].Value;
                    }
                    else if (DateTime.Compare(seriesPoints[positions[index]].Time, timeFrame) == 0)
                    {
                        value = seriesPoints[positions[index]].Value;
                        positions[index]++;
                    }
                    else if (positions[index] > 0)
                        value = seriesPoints[positions[index] - 1].Value;

                    // Row: time in UTC, first series with three decimals, this series with two,
                    // both with a dot as decimal separator, separated by semicolons.
                    string outStr = string.Format("{0};{1};{2}", timeFrame.ToUniversalTime().ToString("dd.MM.yyyy HH:mm:ss"), firstValue.ToString("0.000", CultureInfo.GetCultureInfo("en-US")), value.ToString("0.00", CultureInfo.GetCultureInfo("en-US")));
                    if (csvBuilder[index - 1] == null)
                    {
                        csvBuilder[index - 1] = new StringBuilder();
                    }
                    csvBuilder[index - 1].AppendLine(outStr);
                }
            }

            for (int i = 0; i < SeriesList.Count - 1; i++)
            {
                if (csvBuilder[i] != null)
                    File.WriteAllText(outputDirectory.FullName + "\\" + DisplayName + "." + SeriesList[i + 1].Name + "." + dir + ".csv", csvBuilder[i].ToString());
            }
            // An existing zip is removed first, since CreateFromDirectory does not overwrite a
            // file.
            File.Delete(newFile);
            ZipFile.CreateFromDirectory(outputDirectory.FullName, newFile);
            ShowToast("Файл успешно сохранён (" + newFile + ")");
        }
        catch (Exception ex)
        {
            ShowToastError(ex.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Сохраняет данные графика в XLSX. Каждая серия - отдельная группа столбцов одного листа.
    /// </summary>
    public void ExportToXLS()
    {
        // The suggested name is built from both range ends; the dialog may change it.
        var fileName = "График за " + _actualDateStart.ToString("yyyyMMdd.HH-mm-ss") + " — " + _actualDateEnd.ToString("yyyyMMdd.HH-mm-ss");

        if (!_infr.TryGetSaveFileName("xlsx", "Xlsx|*.xlsx", fileName, out var saveFileDialog))
        {
            return;
        }

        IsBusy = true;
        try
        {
            Workbook workbook = new Workbook();
            Worksheet worksheet = workbook.Worksheets.Add();
            int offset = 0;
            if (SeriesList.Count > 0)
            {
                // Each series takes four columns: time, value, a flag for unreliable points and an
                // empty spacer; its full name sits above them in the first row.
                foreach (Series item in SeriesList)
                {
                    worksheet.Cells[0, offset].SetValue(item.FullName);
                    worksheet.Cells[1, offset].SetValue("Время");
                    worksheet.Cells[1, offset + 1].SetValue("Значение");
                    worksheet.Cells[1, offset + 2].SetValue("Флаг");
                    for (int i = 0; i < item.Points.Count; i++)
                    {
                        worksheet.Cells[i + 2, offset].SetValue(item.Points[i].Time.ToString("dd.MM.yyyy HH:mm:ss"));
                        // Values are written as text with at most three decimals.
                        worksheet.Cells[i + 2, offset + 1].SetValue(item.Points[i].Value.ToString("0.0##"));
                        if (item.Points[i].IsUnreliable)
                            worksheet.Cells[i + 2, offset + 2].SetValue("Недостоверно");
                    }
                    worksheet.Columns[offset].AutoFitWidth();
                    worksheet.Columns[offset + 3].SetWidth(new ColumnWidth(10, false));
                    offset += 4;
                }
            }

            IWorkbookFormatProvider formatProvider = new XlsxFormatProvider();
            using (Stream stream = File.Open(saveFileDialog, FileMode.Create))
            {
                formatProvider.Export(workbook, stream);
            }

            ShowToast("Файл успешно сохранён");
        }
        catch (Exception ex)
        {
            ShowToastError(ex.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Renders the chart through the view into the chosen PNG file; errors become a toast.
    /// </summary>
    public void ExportToPNG()
    {
        var fileName = "График за " + _actualDateStart.ToString("yyyyMMdd.HH-mm-ss") + " — " +
                       _actualDateEnd.ToString("yyyyMMdd.HH-mm-ss");

        if (!_infr.TryGetSaveFileName("png", "Png|*.png", fileName, out var saveFileDialog))
        {
            return;
        }

        IsBusy = true;
        try
        {
            using (Stream stream = File.Open(saveFileDialog, FileMode.Create))
            {
                _view.ExportGraphToPNG(stream);
            }
            ShowToast("Файл успешно сохранён");
        }
        catch (Exception ex)
        {
            ShowToastError(ex.Message);
        }

        IsBusy = false;
    }

    #endregion

    #region Other

    public void OnRetroSelect()
    {
        // Shows the selected retrospective's name as a toast.
        ShowToast(RetroName!);
    }

    public async Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
        // An address published elsewhere in the application is added like a single manual
        // addition, waiting for any build first.
        await ExecuteAddTmAddr(ea.TmAddr);
    }

    /// <summary>
    /// Переключает видимость боковой панели обозревателя дерева ТМ-параметров.
    /// </summary>
    public void ToggleTmTreeBrowser()
    {
        SideScreen.TogglePanel(_tmTreeBrowserScreen);
    }

    #endregion

    #region Periodic Update Methods

    /// <summary>
    /// Интервал автоматического обновления для обычного режима в секундах
    /// </summary>
    private const int PeriodicUpdateIntervalSeconds = 5;

    /// <summary>
    /// Таймер для периодического обновления данных (только в обычном режиме)
    /// </summary>
    private System.Threading.Timer? _periodicUpdateTimer;

    /// <summary>
    /// Запустить таймер периодического обновления
    /// </summary>
    private void StartPeriodicUpdate()
    {
        // Creates the timer only if none runs, so repeated calls keep one timer; its first tick
        // comes five seconds after start.
        if (_periodicUpdateTimer == null)
        {
            _periodicUpdateTimer = new System.Threading.Timer(
                PeriodicUpdateCallback,
                null,
                TimeSpan.FromSeconds(PeriodicUpdateIntervalSeconds),
                TimeSpan.FromSeconds(PeriodicUpdateIntervalSeconds));
        }
    }

    /// <summary>
    /// Остановить таймер периодического обновления
    /// </summary>
    private void StopPeriodicUpdate()
    {
        // Disposing stops further ticks; a callback already running may still finish.
        _periodicUpdateTimer?.Dispose();
        _periodicUpdateTimer = null;
    }

    /// <summary>
    /// Обработчик таймера для периодического обновления
    /// </summary>
    private async void PeriodicUpdateCallback(object? state)
    {
        // Не обновляем, если режим онлайн, период отключён или идет другой запрос
        if (!IsPeriodicUpdateEnabled || IsLiveMode || _exeRequest)
        {
            return;
        }

        // Проверяем, находимся ли мы в текущем диапазоне
        var now = DateTime.Now;
        // Only a range that contains the current time can receive new data.
        if (now < _actualDateStart || now > _actualDateEnd)
        {
            return;
        }

        // Обновляем график на главном потоке
        await Execute.OnUIThreadAsync(async () =>
        {
            // The update runs on the UI thread because it changes bound collections.
            await UpdateChartPeriodic();
        });
    }

    /// <summary>
    /// Периодическое обновление графика без полной перестройки
    /// </summary>
    private async Task UpdateChartPeriodic()
    {
        // Skips when a build is running or live mode is on.
        if (_exeRequest || IsLiveMode)
        {
            return;
        }

        try
        {
            // Holds the busy flag so no build or live tick runs while points are appended.
            _exeRequest = true;

            // Обновляем данные для каждой серии
            foreach (var series in SeriesList)
            {
                // Получаем последнюю точку данных
                if (series.Points.Any())
                {
                    // Series without points are skipped; the others are extended from their last
                    // point to now.
                    var lastPoint = series.Points.Last();
                    var startTime = lastPoint.Time;
                    var endTime = DateTime.Now;

                    // Если после последней точки прошло время, обновляем данные
                    if (endTime > startTime)
                    {
                        await UpdateSeriesFromLastPoint(series, startTime, endTime);
                    }
                }
            }

            Refresh();
        }
        finally
        {
            _exeRequest = false;
        }
    }

    /// <summary>
    /// Обновить данные серии начиная с последней точки
    /// </summary>
    private async Task UpdateSeriesFromLastPoint(Series series, DateTime fromTime, DateTime toTime)
    {
        // Fetches data after the last point with the current source, mode and step, keeps only
        // points later than the last one, and appends them, with min and max for averages.
        if (series.TmTag is TmAnalog tmAnalog)
        {
            // Получаем новые данные
            IReadOnlyCollection<ITmAnalogRetro>? points = null;

            // Определяем начало запроса в зависимости от источника данных
            var queryStartTime = fromTime;
            switch (ChartSourceType)
            {
                case ChartSourceType.ImpulseArchive:
                    queryStartTime = fromTime;
                    break;
                case ChartSourceType.Retrospective:
                    //для ретроспективы запрашивается еще один шаг до последней точки
                    queryStartTime = fromTime.AddSeconds(-_actualStep);
                    break;
            }

            switch (ChartSourceType)
            {
                case ChartSourceType.ImpulseArchive:
                    if (IsInstantValuesMode)
                    {
                        points = await _api.GetImpulseArchiveInstant(tmAnalog,
                            new TmAnalogRetroFilter(queryStartTime, toTime));
                    }
                    else if (IsAverageMode)
                    {
                        var imp = new TmAnalogRetroFilter(queryStartTime, toTime, _actualStep);
                        points = await _api.GetImpulseArchiveAverage(tmAnalog, imp);
                    }
                    else
                    {
                        var imp = new TmAnalogRetroFilter(queryStartTime, toTime, _actualStep);
                        points = await _api.GetImpulseArchiveSlices(tmAnalog, imp);
                    }
                    break;
                case ChartSourceType.Retrospective:
                    {
                        // Retrospectives are asked from a whole minute, using the selected period
                        // or the current step.
                        queryStartTime = queryStartTime.StripSeconds();
                        var retroStep = _retroStep > 0 ? _retroStep : _actualStep;
                        var filter = new TmAnalogRetroFilter(queryStartTime, toTime, retroStep);
                        points = await _api.GetAnalogRetro(tmAnalog, filter, _retroNum);
                    }
                    break;
            }

            if (points != null && points.Any())
            {
                // Фильтруем точки, которые уже есть в серии
                var lastPointTime = series.Points.Last().Time;
                var newPoints = new List<ChartPointW>();
                var newMaxPoints = new List<ChartPointW>();
                var newMinPoints = new List<ChartPointW>();
                foreach (var r in points)
                {
                    if (Math.Abs(r.Value) < 1.0E+12)
                    {
                        var time = r.Time;
                        if (IsAverageMode && r is TmAnalogImpulseArchiveAverage avg)
                        {
                            // Averages are shifted to the start of their period exactly as in
                            // BuildAnalogPoints, so points already shown are recognised and
                            // skipped.
                            time = avg.Time.AddMinutes(-_actualStep / 60);
                        }

                        // Anything at or before the last point is already on the chart.
                        if (time <= lastPointTime) continue;
                        newPoints.Add(new ChartPointW(time, r.Value, r.IsUnreliable));

                        if (IsAverageMode && r is TmAnalogImpulseArchiveAverage avg2)
                        {
                            newMaxPoints.Add(new ChartPointW(time, avg2.MaxValue));
                            newMinPoints.Add(new ChartPointW(time, avg2.MinValue));
                        }
                    }
                }

                if (newPoints.Count > 0)
                {
                    series.Points.AddRange(newPoints);
                    series.PointsMax.AddRange(newMaxPoints);
                    series.PointsMin.AddRange(newMinPoints);

                    // Перестраиваем min/max, если они отображаются
                    if (IsMinMaxVisible)
                    {
                        // Bands are recalculated only while they are visible.
                        series.ApplyMinMax();
                    }
                }
            }
        }
        else if (series.TmTag is TmStatus tmStatus)
        {
            // Для дискретных сигналов получаем события за период
            var filter = new TmEventFilter(fromTime, toTime)
            {
                Types = TmEventTypes.StatusChange
            };
            // Status events after the last point are appended as single points with their new
            // state.
            filter.AddTmAddr(tmStatus.TmAddr);

            var events = await _api.GetEventsArchive(filter);
            if (events != null && events.Any())
            {
                var lastPointTime = series.Points.Last().Time;
                foreach (var evt in events.Where(e => e.Time > lastPointTime))
                {
                    if (evt.ChangedStatus != null)
                    {
                        var status = evt.ChangedStatus.IsOn ? 1 : 0;
                        series.Points.Add(new ChartPointW(
                            evt.Time!.Value,
                            status,
                            evt.ChangedStatus.IsInvalid));
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Фоновое обновление графика в онлайн-режиме
    /// </summary>
    private class UpdateService : BackgroundService
    {
        /// <summary>
        /// Owner whose Update runs on each tick.
        /// </summary>
        private readonly SimpleGraphDocumentViewModel _owner;

        public UpdateService(SimpleGraphDocumentViewModel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Calls Update, then waits UpdateInterval, until StopAsync cancels the token; each Update
        /// completes before the wait starts.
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
