/*
 * Builds each series chart in code from its ChartSeriesData. A change of DataContext clears the
 * chart, subscribes to the new data's PropertyChanged and rebuilds the chart through Fill. Any
 * later property change on that data rebuilds it again, whichever property changed.
 */
namespace Belbeno.Oik.Modules.Chart.Widgets.Chart;

public partial class Chart12X8WidgetView
{
    public Chart12X8WidgetView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A series' chart draws its points between its display bounds (the chart's line and axis take
    /// no bindings), again whenever the series gets new points or bounds.
    /// </summary>
    private void SeriesChart_OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        var chart = (Telerik.Windows.Controls.RadCartesianChart)sender;
        // Clearing comes before the type check, so a null or foreign DataContext leaves an empty
        // chart instead of the previous series.
        chart.Series.Clear();
        if (e.NewValue is not ChartSeriesData data) return;

        void OnDataChanged(object? s, System.ComponentModel.PropertyChangedEventArgs a)
        {
            // Handlers are not removed when the DataContext changes; an old handler detaches
            // itself the next time its old data raises a change, and that change does not redraw
            // the chart.
            if (chart.DataContext != data)
            {
                data.PropertyChanged -= OnDataChanged;
                return;
            }
            Fill(chart, data);
        }

        data.PropertyChanged += OnDataChanged;
        Fill(chart, data);
    }

    private static void Fill(Telerik.Windows.Controls.RadCartesianChart chart, ChartSeriesData data)
    {
        if (chart.VerticalAxis is Telerik.Windows.Controls.ChartView.LinearAxis axis)
        {
            // A missing bound is passed to the axis as NaN rather than kept from the previous
            // data.
            axis.Minimum = data.DisplayMin ?? double.NaN;
            axis.Maximum = data.DisplayMax ?? double.NaN;
        }
        chart.Series.Clear();
        // A new LineSeries replaces the old one on every pass, so the chart always points at the
        // series' current Points object, read by the property names Time and Value.
        chart.Series.Add(new Telerik.Windows.Controls.ChartView.LineSeries
        {
            ItemsSource = data.Points,
            CategoryBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("Time"),
            ValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("Value"),
        });
    }
}
