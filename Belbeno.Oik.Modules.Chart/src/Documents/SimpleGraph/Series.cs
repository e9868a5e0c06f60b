using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.ChartView;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph;

/// <summary>
/// One tag on the chart: its points (main line, max/min band, unreliable runs, live tail), colour,
/// zoom and pan, axis labels, tech zones and the current value shown in the series panel.
/// </summary>
public class Series : PropertyChangedBase
{
    public Series(TmTag tmTag, Color color, bool isMulti, string? specialName)
    {
        TmTag = tmTag;
        _colorSeries = color;
        _isMulti = isMulti;
        // A special name wins; otherwise an analog is "Name, Unit" (no unit: just the name).
        Name = !string.IsNullOrEmpty(specialName) ? specialName
            : tmTag is TmAnalog analog && !string.IsNullOrEmpty(analog.Unit) ? analog.Name + ", " + analog.Unit
            : tmTag.Name;
    }

    public TmTag TmTag { get; }
    public string Name { get; }
    public string FullName => $"{TmTag.TmAddr} {Name}";
    public bool IsStatus => TmTag.IsStatus;
    /// <summary>The unit after a value in the readout (with its leading space), empty for a state.</summary>
    public string Unit => TmTag is TmAnalog analog && !string.IsNullOrEmpty(analog.Unit) ? " " + analog.Unit : string.Empty;

    public IObservableCollection<ChartPointW> Points { get; } = new BindableCollection<ChartPointW>();
    public IObservableCollection<ChartPointW> PointsMax { get; } = new BindableCollection<ChartPointW>();
    public IObservableCollection<ChartPointW> PointsMin { get; } = new BindableCollection<ChartPointW>();
    public IObservableCollection<ChartPointW> PointsInvalid { get; } = new BindableCollection<ChartPointW>();
    public IObservableCollection<ChartPointW> PointsLive { get; } = new BindableCollection<ChartPointW>();
    /// <summary>An empty point at the range start that holds the time axis while the series has no data.</summary>
    public IObservableCollection<ChartPointW> PointsDummy { get; } = new BindableCollection<ChartPointW>();

    private Color _colorSeries;
    public Color ColorSeries { get => _colorSeries; set => Set(ref _colorSeries, value); }

    private bool _isMulti;
    public bool IsMulti { get => _isMulti; set => Set(ref _isMulti, value); }

    private bool _isVisible = true;
    public bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value); }

    private bool _isDeleteEnable = true;
    public bool IsDeleteEnable { get => _isDeleteEnable; set => Set(ref _isDeleteEnable, value); }

    private bool _isMinMaxVisible;
    public bool IsMinMaxVisible
    {
        get => _isMinMaxVisible;
        set
        {
            if (Set(ref _isMinMaxVisible, value)) ApplyMinMax();
        }
    }

    private bool _isInstantValuesMode;
    public bool IsInstantValuesMode { get => _isInstantValuesMode; set => Set(ref _isInstantValuesMode, value); }

    private bool _isPointsVisible;
    public bool IsPointsVisible { get => _isPointsVisible; set => Set(ref _isPointsVisible, value); }

    private bool _isTechParamsVisible;
    public bool IsTechParamsVisible { get => _isTechParamsVisible; set => Set(ref _isTechParamsVisible, value); }

    private ChartZoneParameters? _techZoneParams;
    public ChartZoneParameters? TechZoneParams { get => _techZoneParams; set => Set(ref _techZoneParams, value); }

    private DateTime _dateStart;
    public DateTime DateStart { get => _dateStart; set => Set(ref _dateStart, value); }

    private DateTime _dateEnd;
    public DateTime DateEnd { get => _dateEnd; set => Set(ref _dateEnd, value); }

    private Size _zoom = new(1, 1);
    public Size Zoom { get => _zoom; set => Set(ref _zoom, value); }

    private Point _panOffset;
    public Point PanOffset { get => _panOffset; set => Set(ref _panOffset, value); }

    private Size _maxZoom = new(1, 1);
    public Size MaxZoom { get => _maxZoom; set => Set(ref _maxZoom, value); }

    private ChartPanZoomMode _zoomMode = ChartPanZoomMode.Horizontal;
    public ChartPanZoomMode ZoomMode { get => _zoomMode; set => Set(ref _zoomMode, value); }

    private int _interval = 1;
    /// <summary>Every how many ticks of the time axis a label is drawn.</summary>
    public int Interval { get => _interval; set => Set(ref _interval, value); }

    private string _labelFormat = ScaleCalculate.DefaultFormat;
    public string LabelFormat { get => _labelFormat; set => Set(ref _labelFormat, value); }

    private string _currentValue = string.Empty;
    public string CurrentValue { get => _currentValue; set => Set(ref _currentValue, value); }

    private string _currentValueTime = string.Empty;
    public string CurrentValueTime { get => _currentValueTime; set => Set(ref _currentValueTime, value); }

    private bool _isVisibleCurrentValue;
    public bool IsVisibleCurrentValue { get => _isVisibleCurrentValue; set => Set(ref _isVisibleCurrentValue, value); }

    private double _minY = double.NaN;
    /// <summary>The value axis' lower bound (NaN: the chart's own); set by ApplyMinMax.</summary>
    public double MinY { get => _minY; private set => Set(ref _minY, value); }

    private double _maxY = double.NaN;
    public double MaxY { get => _maxY; private set => Set(ref _maxY, value); }

    /// <summary>
    /// Empties every line for a new build from dateStart; the dummy point keeps the axis at the
    /// range start until data comes.
    /// </summary>
    public void Clear(DateTime dateStart)
    {
        Points.Clear();
        PointsMax.Clear();
        PointsMin.Clear();
        PointsInvalid.Clear();
        PointsLive.Clear();
        PointsDummy.Clear();
        PointsDummy.Add(new ChartPointW(dateStart, double.NaN));
        DateStart = dateStart;
        MinY = double.NaN;
        MaxY = double.NaN;
    }

    /// <summary>
    /// Fits the value axis to the drawn points, the max/min band included when it is shown.
    /// </summary>
    public void ApplyMinMax()
    {
        var values = Points.Concat(PointsLive);
        if (IsMinMaxVisible)
            values = values.Concat(PointsMax).Concat(PointsMin);
        var finite = values.Select(p => p.Value).Where(double.IsFinite).ToList();
        MinY = finite.Count > 0 ? finite.Min() : double.NaN;
        MaxY = finite.Count > 0 ? finite.Max() : double.NaN;
    }

    /// <summary>The point of the main line (or live tail) nearest to time, if within maxResponse.</summary>
    public ChartPointW? FindNearestPoint(DateTime time, TimeSpan maxResponse) =>
        Nearest(Nearest(Points, time, maxResponse), Nearest(PointsLive, time, maxResponse), time);

    public ChartPointW? FindNearestMax(DateTime time, TimeSpan maxResponse) => Nearest(PointsMax, time, maxResponse);

    public ChartPointW? FindNearestMin(DateTime time, TimeSpan maxResponse) => Nearest(PointsMin, time, maxResponse);

    /// <summary>The state in force at time: the last change at or before it.</summary>
    public ChartPointW? FindStatePoint(DateTime time)
    {
        var i = IndexAfter(Points, time) - 1;
        return i >= 0 ? Points[i] : null;
    }

    private static ChartPointW? Nearest(IList<ChartPointW> points, DateTime time, TimeSpan maxResponse)
    {
        var i = IndexAfter(points, time);
        var before = i > 0 ? points[i - 1] : null;
        var after = i < points.Count ? points[i] : null;
        var nearest = Nearest(before, after, time);
        return nearest != null && (nearest.Time - time).Duration() <= maxResponse ? nearest : null;
    }

    private static ChartPointW? Nearest(ChartPointW? a, ChartPointW? b, DateTime time)
    {
        if (a == null) return b;
        if (b == null) return a;
        return (a.Time - time).Duration() <= (b.Time - time).Duration() ? a : b;
    }

    /// <summary>The index of the first point later than time (the points go in time order).</summary>
    private static int IndexAfter(IList<ChartPointW> points, DateTime time)
    {
        int lo = 0, hi = points.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            if (points[mid].Time <= time) lo = mid + 1;
            else hi = mid;
        }
        return lo;
    }
}

/// <summary>One sample of a series; Value is set to NaN to break an unreliable run in the line.</summary>
public class ChartPointW : PropertyChangedBase
{
    public ChartPointW(DateTime time, double value, bool isUnreliable = false)
    {
        Time = time;
        _value = value;
        IsUnreliable = isUnreliable;
    }

    public DateTime Time { get; }
    public bool IsUnreliable { get; }

    private double _value;
    public double Value { get => _value; set => Set(ref _value, value); }
}
