/*
 * Renders one analog series as an ApexCharts line chart with two series: the full series, and a
 * dashed overlay that holds only the points flagged unreliable. On initialisation it builds
 * theme-dependent options and refreshes the group and tooltip settings. It then subscribes to
 * chart-update and window-resize events on the event bus, and Dispose removes both subscriptions.
 * All options live in one _chartOptions object that later refreshes change in place before asking
 * the captured chart to update or fully re-render. After a render the width is recomputed from the
 * window width, and a change causes one more render.
 */
using ApexCharts;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.Chart;

[Authorize]
public class AnalogChart : ComponentBase, IDisposable
{
    /// <summary>
    /// Built by SetupChart and then changed in place by the group and tooltip setup, so the chart
    /// always reads the current settings through the same reference.
    /// </summary>
    private readonly ApexChartOptions<AnalogRetroPoint> _chartOptions = new();

    /// <summary>
    /// Captured from the rendered ApexChart and null until the first render, so the Refresh made
    /// during initialisation does not touch the chart.
    /// </summary>
    private ApexChart<AnalogRetroPoint>? _chart;
    /// <summary>
    /// When true, UpdateChartStates calls RenderAsync instead of UpdateOptionsAsync; each
    /// ChartUpdateEvent recomputes it.
    /// </summary>
    private bool _needRerender;

    /// <summary>
    /// Starting width, used until OnAfterRenderAsync derives one from the window width.
    /// </summary>
    private int _chartWidth = 360;

    /// <summary>
    /// Remembers which slice type the current tooltip options were built for.
    /// </summary>
    private SliceType? lastSliceType;

    [Parameter] public AnalogSeriesInfo SeriesInfo { get; set; } = null!;
    [Parameter] public bool IsGroup { get; set; }

    [Parameter] public string LineColor { get; set; } = string.Empty;
    [Parameter] public string LineInvColor { get; set; } = string.Empty;

    [Parameter] public int Index { get; set; }

    [Parameter] public ChartPageOptions ChartPageOptions { get; set; } = null!;

    [Inject] private IOikHttpApi Api { get; set; } = null!;
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private IEventBus EventBus { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ApexChart<AnalogRetroPoint>>(0);
        builder.AddComponentParameter(1, "Options", _chartOptions);
        builder.AddComponentParameter(2, "Title", SeriesInfo.AnalogName);
        // Group charts get the shorter height.
        builder.AddComponentParameter(3, "Height", IsGroup ? "200" : "400");
        builder.AddComponentParameter(4, "Width", _chartWidth);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(series =>
        {
            // First series draws every point as a solid one-pixel line in LineColor.
            series.OpenComponent<ApexPointSeries<AnalogRetroPoint>>(6);
            series.AddComponentParameter(7, "Items", SeriesInfo.Points);
            series.AddComponentParameter(8, "SeriesType", SeriesType.Line);
            // Points without a time fall back to DateTime.MinValue.
            series.AddComponentParameter(9, "XValue", (Func<AnalogRetroPoint, object>)(e => e.Time ?? DateTime.MinValue));
            series.AddComponentParameter(10, "YValue", (Func<AnalogRetroPoint, decimal?>)(e => e.Value));
            series.AddComponentParameter(11, "Stroke", new SeriesStroke { Color = LineColor, DashSpace = 0, Width = 1 });
            // Attaches the unit label to each data point so the tooltip formatter can show it.
            series.AddComponentParameter(12, "DataPointMutator", (Action<DataPoint<AnalogRetroPoint>>)SetCustomData);
            series.AddComponentParameter(13, "Name", "");
            series.CloseComponent();

            // Second series plots a value only for unreliable points and null elsewhere, so it
            // appears as dashed segments over the first series; the tooltip formatter relies on
            // this being series index 1.
            series.OpenComponent<ApexPointSeries<AnalogRetroPoint>>(15);
            series.AddComponentParameter(16, "Items", SeriesInfo.Points);
            series.AddComponentParameter(17, "SeriesType", SeriesType.Line);
            series.AddComponentParameter(18, "XValue", (Func<AnalogRetroPoint, object>)(e => e.Time ?? DateTime.MinValue));
            series.AddComponentParameter(19, "YValue", (Func<AnalogRetroPoint, decimal?>)(e => e.IsUnreliable ? e.Value : null));
            series.AddComponentParameter(20, "Stroke", new SeriesStroke { Color = LineInvColor, DashSpace = 2, Width = 2 });
            series.AddComponentParameter(21, "DataPointMutator", (Action<DataPoint<AnalogRetroPoint>>)SetCustomData);
            series.AddComponentParameter(22, "Name", "");
            series.CloseComponent();
        }));
        // Keeps the chart instance so the refresh and sizing logic can reach it.
        builder.AddComponentReferenceCapture(23, value => _chart = (ApexChart<AnalogRetroPoint>)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The options must exist before Refresh sets Chart.Group and Tooltip on them.
        SetupChart();
        await Refresh();
        // Subscriptions start after the first Refresh, and Dispose removes both.
        EventBus.Subscribe<ChartUpdateEvent>(OnChartUpdateEvent);
        EventBus.Subscribe<WindowResizedEvent>(OnWindowResizedEvent);
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // Sizing waits until the chart has series.
        if (_chart?.Series?.Count > 0)
        {
            // Narrow windows get 60 pixels of right padding and others get 356. A 1500-pixel
            // window gives 1500 - 356 = 1144; a 1200-pixel window gives 1200 - 60 = 1140.
            var rightPadding = Infrastructure.WindowWidth < 1380 ? 60 : 356;
            var chartWidth = Infrastructure.WindowWidth - rightPadding;
            // Comparing before StateHasChanged stops a render loop, because the extra render
            // computes the same width and changes nothing.
            if (chartWidth != _chartWidth)
            {
                _chartWidth = chartWidth;
                StateHasChanged();
            }
        }

        return Task.CompletedTask;
    }

    private async Task OnChartUpdateEvent(ChartUpdateEvent e)
    {
        // A full re-render is chosen only for a group chart whose live options still have an empty
        // group name; if the chart is not captured yet, the comparison is false.
        _needRerender = _chart?.Options.Chart.Group == "" && IsGroup;
        await Refresh();
    }

    private async Task Refresh()
    {
        // Group and tooltip options are changed first so that the update below pushes them to the
        // chart.
        SetupChartGroupProperties();
        SetupChartToolTipProperties();
        await UpdateChartStates();
    }

    private async Task UpdateChartStates()
    {
        if (_chart?.Series?.Count > 0)
        {
            if (_needRerender)
                await _chart.RenderAsync();
            else
                await _chart.UpdateOptionsAsync(false, true, false);
        }
    }

    private void SetupChart()
    {
        // Theme colours are read only here, during initialisation.
        var theme = Infrastructure.UserSettings.ThemeId == SettingsTheme.Dark ? Mode.dark : Mode.light;
        var foreColor = Infrastructure.UserSettings.ThemeId == SettingsTheme.Dark ? "#F5F6F5" : "#0B173D";
        var lineColor = Infrastructure.UserSettings.ThemeId == SettingsTheme.Dark ? "#91BAFF" : "#002D9C";
        var axesColor = Infrastructure.UserSettings.ThemeId == SettingsTheme.Dark ? "#606060" : "#E0E0E0";
        // Overwrites whatever the parent passed for LineColor and LineInvColor with the theme
        // colours.
        LineColor = lineColor;
        LineInvColor = Infrastructure.UserSettings.ThemeId == SettingsTheme.Dark ? "#404040" : "#f5f6f5";

        _chartOptions.Theme = new Theme { Mode = theme };
        // The id includes Index so each chart instance gets its own id; for example, Index 3 gives
        // chart3.
        _chartOptions.Chart = new ApexCharts.Chart
        {
            Id = $"chart{Index}",
            ForeColor = foreColor,
            Locales = [Locales.CustomLocale],
            DefaultLocale = "CustomLocale",
            Toolbar = new Toolbar(),
            Animations = new Animations { Enabled = false }
        };
        _chartOptions.Legend = new Legend
        {
            Show = false
        };
        _chartOptions.Colors = [lineColor];
        _chartOptions.Title = new Title
        {
            Align = Align.Left,
            Style = new TitleStyle { FontWeight = 400 }
        };
        // Axis dates are labelled in local time rather than UTC.
        _chartOptions.Xaxis = new XAxis
        {
            Type = XAxisType.Datetime,
            Tooltip = new AxisTooltip { Enabled = true },
            Labels = new XAxisLabels { DatetimeUTC = false },
            AxisBorder = new AxisBorder { Color = axesColor },
            AxisTicks = new AxisTicks { Color = axesColor }
        };
        _chartOptions.Yaxis =
        [
            new YAxis
            {
                // Precision becomes the number of decimals on the Y axis.
                DecimalsInFloat = SeriesInfo.Precision,
                Tooltip = new YAxisTooltip { Enabled = false }
            }
        ];
        _chartOptions.Grid = new Grid
        {
            BorderColor = axesColor,
            Yaxis = new GridYAxis { Lines = new Lines { Show = true } }
        };
        _chartOptions.Markers = null;
        _chartOptions.NoData = new NoData();
    }

    private void SetCustomData(DataPoint<AnalogRetroPoint> datapoint)
    {
        // The tooltip formatter reads this object as extra.label for series 0 and extra.invalid
        // for series 1.
        datapoint.Extra = new AdditionalData { Label = SeriesInfo.AnalogUnit };
    }

    private void SetupChartGroupProperties()
    {
        // Every chart gets the same group name, which ApexCharts uses to synchronise charts that
        // share a group.
        _chartOptions.Chart.Group = "multi";
        _chartOptions.Chart.Toolbar.Show = true;
    }

    private void SetupChartToolTipProperties()
    {
        // Tooltip options are rebuilt only when the slice type changes; lastSliceType starts
        // unset, so the first call always builds the tooltip.
        if (ChartPageOptions.SelectedSliceType == lastSliceType)
            return;

        // The Tracking slice turns the tooltip off entirely.
        if (ChartPageOptions.SelectedSliceType == SliceType.Tracking)
        {
            _chartOptions.Tooltip = new Tooltip
            {
                Enabled = false
            };
        }
        else
        {
            // For series 0 the formatter shows the value plus its unit. For series 1 it returns
            // the invalid-point text only where the value is non-null, which means only at
            // unreliable points.
            _chartOptions.Tooltip = new Tooltip
            {
                X = new TooltipX { Show = false, Format = "dd MMM yyyy, HH:mm:ss" },
                Y = new TooltipY
                {
                    Formatter = @"function(value, opts) {
                    let extra =  opts.w.config.series[opts.seriesIndex].data[opts.dataPointIndex].extra;
                    if (opts.seriesIndex === 1) {
                        if (value === null) {
                          return ;
                        }
                        return extra.invalid ;}
                    return  value + ' ' + extra.label}"
                },
                Intersect = false,
                Marker = new TooltipMarker { Show = false },
                Fixed = new TooltipFixed { Enabled = true, Position = TooltipPosition.BottomLeft }
            };
        }

        // Recorded only after a rebuild, since the early return skips this line.
        lastSliceType = ChartPageOptions.SelectedSliceType;
    }

    private void OnWindowResizedEvent(WindowResizedEvent e)
    {
        // The re-render lets OnAfterRenderAsync recompute the chart width for the new window size.
        StateHasChanged();
    }

    public void Dispose()
    {
        _chart?.Dispose();
        // Unsubscribing keeps bus events from reaching the component after it is disposed.
        EventBus.Unsubscribe<ChartUpdateEvent>(OnChartUpdateEvent);
        EventBus.Unsubscribe<WindowResizedEvent>(OnWindowResizedEvent);
    }

    /// <summary>
    /// Payload attached to each data point's Extra. Invalid is computed and is the same for every
    /// point, while Label carries the series unit.
    /// </summary>
    public class AdditionalData
    {
        public string Invalid => L.Chart_InvalidPoint;
        public string Label { get; set; } = string.Empty;
    }
}
