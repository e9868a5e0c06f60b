// Stand-in for Blazor-ApexCharts: ApexChart<T> and ApexPointSeries<T>, drawn as plain SVG (one polyline per
// unbroken stretch of each series; null values leave gaps).
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ApexCharts;

public interface IApexSeries<TItem> where TItem : class
{
    string Name { get; }
    IReadOnlyList<DataPoint<TItem>> GetPoints();
    SeriesStroke Stroke { get; }
}

public class ApexChart<TItem> : ComponentBase, IDisposable where TItem : class
{
    [Parameter] public ApexChartOptions<TItem> Options { get; set; } = new();
    [Parameter] public string Title { get; set; }
    [Parameter] public object Height { get; set; }
    [Parameter] public object Width { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    public List<IApexSeries<TItem>> Series { get; } = new();

    internal void AddSeries(IApexSeries<TItem> series)
    {
        if (!Series.Contains(series)) { Series.Add(series); StateHasChanged(); }
    }

    internal void RemoveSeries(IApexSeries<TItem> series) => Series.Remove(series);

    public Task RenderAsync() { StateHasChanged(); return Task.CompletedTask; }

    /// <summary>
    /// All three flags are ignored and only a re-render is queued, unlike the library, which sends
    /// the changed options to the chart in the browser.
    /// </summary>
    public Task UpdateOptionsAsync(bool redrawPaths, bool animate, bool updateSyncedCharts)
    {
        StateHasChanged();
        return Task.CompletedTask;
    }

    public void Dispose() => Series.Clear();

    private static double Size(object v, double def) =>
        v is null ? def : double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : def;

    private static double? ToX(object x) => x switch
    {
        null => null,
        DateTime dt => dt.Ticks / (double)TimeSpan.TicksPerSecond,
        DateTimeOffset dto => dto.UtcTicks / (double)TimeSpan.TicksPerSecond,
        IConvertible c => c.ToDouble(CultureInfo.InvariantCulture),
        _ => null
    };

    /// <summary>
    /// Only Chart.Id, Chart.ForeColor, the grid or axis border colour, Colors and the first
    /// y-axis's DecimalsInFloat shape this plain SVG. Theme, legend, tooltip, locale, animation and
    /// toolbar settings have no effect, and no x-axis labels are drawn, unlike the library's
    /// ApexCharts rendering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ApexChart<TItem>>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();

        double w = Size(Width, 600), h = Size(Height, 300);
        const double pad = 40;
        var fore = Options?.Chart?.ForeColor ?? "currentColor";
        var border = Options?.Grid?.BorderColor ?? Options?.Xaxis?.AxisBorder?.Color ?? "#ccc";
        var all = Series.Select(s => (s, pts: s.GetPoints().Select(p => (x: ToX(p.X), y: p.Y.HasValue ? (double?)(double)p.Y.Value : null))
            .OrderBy(p => p.x ?? double.MinValue).ToList())).ToList();
        var xs = all.SelectMany(a => a.pts).Where(p => p.x.HasValue).Select(p => p.x.Value).ToList();
        var ys = all.SelectMany(a => a.pts).Where(p => p.x.HasValue && p.y.HasValue).Select(p => p.y.Value).ToList();

        builder.OpenElement(10, "svg");
        builder.AddAttribute(11, "id", Options?.Chart?.Id);
        builder.AddAttribute(12, "class", "apexcharts-svg");
        builder.AddAttribute(13, "width", w.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(14, "height", h.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(15, "viewBox", FormattableString.Invariant($"0 0 {w} {h}"));
        builder.AddAttribute(16, "style", $"color:{fore}");

        builder.OpenElement(17, "text");
        builder.AddAttribute(18, "x", "8");
        builder.AddAttribute(19, "y", "16");
        builder.AddAttribute(20, "fill", "currentColor");
        builder.AddContent(21, Title);
        builder.CloseElement();

        builder.OpenElement(22, "rect");
        builder.AddAttribute(23, "x", pad.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(24, "y", "24");
        builder.AddAttribute(25, "width", Math.Max(0, w - pad - 8).ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(26, "height", Math.Max(0, h - 24 - pad).ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(27, "fill", "none");
        builder.AddAttribute(28, "stroke", border);
        builder.CloseElement();

        if (xs.Count > 0 && ys.Count > 0)
        {
            double x0 = xs.Min(), x1 = xs.Max(), y0 = ys.Min(), y1 = ys.Max();
            if (x1 == x0) x1 = x0 + 1;
            if (y1 == y0) { y0 -= 1; y1 += 1; }
            double left = pad, top = 24, pw = Math.Max(1, w - pad - 8), ph = Math.Max(1, h - 24 - pad);
            var decimals = Options?.Yaxis?.FirstOrDefault()?.DecimalsInFloat ?? 2;

            builder.OpenElement(30, "text");
            builder.AddAttribute(31, "x", "2");
            builder.AddAttribute(32, "y", (top + 10).ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(33, "fill", "currentColor");
            builder.AddAttribute(34, "font-size", "10");
            builder.AddContent(35, Math.Round(y1, Math.Clamp(decimals, 0, 10)).ToString(CultureInfo.CurrentCulture));
            builder.CloseElement();
            builder.OpenElement(36, "text");
            builder.AddAttribute(37, "x", "2");
            builder.AddAttribute(38, "y", (top + ph).ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(39, "fill", "currentColor");
            builder.AddAttribute(40, "font-size", "10");
            builder.AddContent(41, Math.Round(y0, Math.Clamp(decimals, 0, 10)).ToString(CultureInfo.CurrentCulture));
            builder.CloseElement();

            var colors = Options?.Colors;
            for (var i = 0; i < all.Count; i++)
            {
                var (s, pts) = all[i];
                var color = s.Stroke?.Color ?? (colors?.Count > 0 ? colors[i % colors.Count] : "currentColor");
                var runs = new List<List<string>>();
                List<string> run = null;
                foreach (var p in pts)
                {
                    if (!p.x.HasValue || !p.y.HasValue) { run = null; continue; }
                    if (run == null) runs.Add(run = new List<string>());
                    var px = left + (p.x.Value - x0) / (x1 - x0) * pw;
                    var py = top + ph - (p.y.Value - y0) / (y1 - y0) * ph;
                    run.Add(FormattableString.Invariant($"{px:0.##},{py:0.##}"));
                }
                builder.OpenRegion(50 + i);
                foreach (var r in runs)
                {
                    builder.OpenElement(0, "polyline");
                    builder.AddAttribute(1, "points", string.Join(" ", r));
                    builder.AddAttribute(2, "fill", "none");
                    builder.AddAttribute(3, "stroke", color);
                    builder.AddAttribute(4, "stroke-width", (s.Stroke?.Width ?? 1).ToString(CultureInfo.InvariantCulture));
                    if (s.Stroke?.DashSpace > 0)
                        builder.AddAttribute(5, "stroke-dasharray", s.Stroke.DashSpace.Value.ToString(CultureInfo.InvariantCulture));
                    builder.CloseElement();
                }
                builder.CloseRegion();
            }
        }
        builder.CloseElement();
    }
}

public class ApexPointSeries<TItem> : ComponentBase, IApexSeries<TItem>, IDisposable where TItem : class
{
    [CascadingParameter] public ApexChart<TItem> Chart { get; set; }
    [Parameter] public IEnumerable<TItem> Items { get; set; }
    [Parameter] public SeriesType SeriesType { get; set; }
    [Parameter] public Func<TItem, object> XValue { get; set; }
    [Parameter] public Func<TItem, decimal?> YValue { get; set; }
    [Parameter] public SeriesStroke Stroke { get; set; }
    [Parameter] public Action<DataPoint<TItem>> DataPointMutator { get; set; }
    [Parameter] public string Name { get; set; }

    public IReadOnlyList<DataPoint<TItem>> GetPoints()
    {
        var list = new List<DataPoint<TItem>>();
        foreach (var item in Items ?? Enumerable.Empty<TItem>())
        {
            var p = new DataPoint<TItem> { X = XValue?.Invoke(item), Y = YValue?.Invoke(item), Items = new[] { item } };
            DataPointMutator?.Invoke(p);
            list.Add(p);
        }
        return list;
    }

    protected override void OnInitialized() => Chart?.AddSeries(this);

    public void Dispose() => Chart?.RemoveSeries(this);
}
