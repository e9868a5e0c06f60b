// Stand-in for Blazor-ApexCharts: the option classes of ApexChartOptions<T> that the web client sets.
namespace ApexCharts;

public class ApexChartOptions<TItem> where TItem : class
{
    public Chart Chart { get; set; } = new();
    public Theme Theme { get; set; }
    public Legend Legend { get; set; }
    public List<string> Colors { get; set; }
    public Title Title { get; set; }
    public XAxis Xaxis { get; set; }
    public List<YAxis> Yaxis { get; set; }
    public Grid Grid { get; set; }
    public Markers Markers { get; set; }
    public NoData NoData { get; set; }
    public Tooltip Tooltip { get; set; }
}

public enum Mode { light, dark }
/// <summary>
/// Each of these enums keeps a single member, where the library's enums also offer other
/// alignments, x-axis types, series types and tooltip positions.
/// </summary>
public enum Align { Left }
public enum XAxisType { Datetime }
public enum SeriesType { Line }
public enum TooltipPosition { BottomLeft }

public class Theme { public Mode? Mode { get; set; } }

public class Chart
{
    public string Id { get; set; }
    public string ForeColor { get; set; }
    public List<ChartLocale> Locales { get; set; }
    public string DefaultLocale { get; set; }
    public Toolbar Toolbar { get; set; }
    public Animations Animations { get; set; }
    public string Group { get; set; }
}

public class Toolbar { public bool? Show { get; set; } }
public class Animations { public bool? Enabled { get; set; } }
public class Legend { public bool? Show { get; set; } }
public class Title { public Align? Align { get; set; } public TitleStyle Style { get; set; } }
public class TitleStyle { public int? FontWeight { get; set; } }

public class XAxis
{
    public XAxisType? Type { get; set; }
    public AxisTooltip Tooltip { get; set; }
    public XAxisLabels Labels { get; set; }
    public AxisBorder AxisBorder { get; set; }
    public AxisTicks AxisTicks { get; set; }
}

public class AxisTooltip { public bool? Enabled { get; set; } }
public class XAxisLabels { public bool? DatetimeUTC { get; set; } }
public class AxisBorder { public string Color { get; set; } }
public class AxisTicks { public string Color { get; set; } }

public class YAxis
{
    public int? DecimalsInFloat { get; set; }
    public YAxisTooltip Tooltip { get; set; }
}

public class YAxisTooltip { public bool? Enabled { get; set; } }
public class Grid { public string BorderColor { get; set; } public GridYAxis Yaxis { get; set; } }
public class GridYAxis { public Lines Lines { get; set; } }
public class Lines { public bool? Show { get; set; } }
/// <summary>
/// Markers and NoData carry no settings here, while the library's classes have members such as the
/// marker size and the no-data text.
/// </summary>
public class Markers { }
public class NoData { }

public class Tooltip
{
    public bool? Enabled { get; set; }
    public TooltipX X { get; set; }
    public TooltipY Y { get; set; }
    public bool? Intersect { get; set; }
    public TooltipMarker Marker { get; set; }
    public TooltipFixed Fixed { get; set; }
}

public class TooltipX { public bool? Show { get; set; } public string Format { get; set; } }
public class TooltipY { public string Formatter { get; set; } }
public class TooltipMarker { public bool? Show { get; set; } }
public class TooltipFixed { public bool? Enabled { get; set; } public TooltipPosition? Position { get; set; } }

public class SeriesStroke
{
    public string Color { get; set; }
    public int? DashSpace { get; set; }
    public int? Width { get; set; }
}

public class ChartLocale { public string Name { get; set; } public LocaleOptions Options { get; set; } }

public class LocaleOptions
{
    public List<string> Months { get; set; }
    public List<string> ShortMonths { get; set; }
    public List<string> Days { get; set; }
    public List<string> ShortDays { get; set; }
    public LocaleToolbar Toolbar { get; set; }
}

public class LocaleToolbar
{
    public string Pan { get; set; }
    public string Reset { get; set; }
    public string Selection { get; set; }
    public string SelectionZoom { get; set; }
    public string ZoomIn { get; set; }
    public string ZoomOut { get; set; }
}

public class DataPoint<TItem>
{
    public object X { get; set; }
    public decimal? Y { get; set; }
    public IEnumerable<TItem> Items { get; set; }
    public object Extra { get; set; }
}
