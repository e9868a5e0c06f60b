/*
 * Code-behind for a chart document view that keeps the all-in-one chart in step with the view
 * model's series list and shows a cursor readout on every per-series chart. A data context change
 * subscribes to the model's property changes, and a replaced or changed series list rebuilds the
 * main chart's line series. Trackball updates turn the closest category time into readouts, which
 * are placed in every item container of ChartsView and Statuses by looking up named template
 * elements. Other handlers collapse the chart row when both chart views are hidden, sync vertical
 * scrolling across table grids, and export the chart container as PNG.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using Telerik.Charting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Grid = System.Windows.Controls.Grid;
using System.Windows.Media.Imaging;
using Stream = System.IO.Stream;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph
{
    /// <summary>
    /// Логика взаимодействия для SimpleGraphDocumentView.xaml
    /// </summary>
    public partial class SimpleGraphDocumentView
    {
        public string test = "test";

        public SimpleGraphDocumentView()
        {
            InitializeComponent();
            // All model and list subscriptions hang off this handler, so the chart stays empty
            // until a SimpleGraphDocumentViewModel becomes the data context.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The all-in-one chart draws every line series of the model's list; it is refilled when the
        /// list is replaced or changes.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching the old model first keeps a replaced model's SeriesList notifications from
            // rebuilding this chart.
            if (e.OldValue is SimpleGraphDocumentViewModel oldModel) oldModel.PropertyChanged -= OnModelPropertyChanged;
            if (e.NewValue is SimpleGraphDocumentViewModel newModel) newModel.PropertyChanged += OnModelPropertyChanged;
            // Runs for every context change, including to null or a non-model value, so the main
            // chart is cleared when no model is present.
            WatchSeriesList();
        }

        /// <summary>
        /// The list currently subscribed to, kept so its CollectionChanged handler can be removed
        /// when the model or its SeriesList is replaced.
        /// </summary>
        private INotifyCollectionChanged _watchedSeriesList;

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a SeriesList replacement matters here, because changes inside the list arrive
            // through CollectionChanged.
            if (e.PropertyName == nameof(SimpleGraphDocumentViewModel.SeriesList)) WatchSeriesList();
        }

        private void WatchSeriesList()
        {
            // Unsubscribing before reassigning prevents a stale list from rebuilding the chart and
            // keeps the handler from being attached twice.
            if (_watchedSeriesList != null) _watchedSeriesList.CollectionChanged -= OnSeriesListChanged;
            _watchedSeriesList = (DataContext as SimpleGraphDocumentViewModel)?.SeriesList;
            if (_watchedSeriesList != null) _watchedSeriesList.CollectionChanged += OnSeriesListChanged;
            // Null arguments are fine because the handler ignores them; this forces an immediate
            // rebuild for the new list, or a clear when there is none.
            OnSeriesListChanged(null, null);
        }

        private void OnSeriesListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, whatever its action, rebuilds the chart from scratch instead of applying
            // the change incrementally.
            ChartMain.Series.Clear();
            // Status series are left out of the all-in-one chart, and a list that is not an
            // IEnumerable<Series> yields an empty sequence, leaving the chart blank.
            foreach (var series in (_watchedSeriesList as IEnumerable<Series>)?.Where(s => !s.IsStatus) ?? [])
                AddLines(ChartMain, series);
        }

        /// <summary>
        /// A chart of one series (multi-chart and status templates) draws that series' point lists.
        /// </summary>
        private void SeriesChart_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the main chart, this one does not filter by IsStatus, so status templates
            // draw their series here.
            var chart = (RadCartesianChart)sender;
            chart.Series.Clear();
            // The chart is cleared even when the new context is not a Series, so a recycled
            // template never shows old lines.
            if (e.NewValue is Series series) AddLines(chart, series);
        }

        private static void AddLines(RadCartesianChart chart, Series series)
        {
            // One brush is shared by the main, max, min and live lines so they match the series
            // color.
            var stroke = new SolidColorBrush(series.ColorSeries);
            chart.Series.Add(Line(series.Points, stroke, "Main"));
            chart.Series.Add(Line(series.PointsMax, stroke, "MinMax"));
            chart.Series.Add(Line(series.PointsMin, stroke, "MinMax"));
            // Invalid points are always drawn gray, whatever the series color.
            chart.Series.Add(Line(series.PointsInvalid, System.Windows.Media.Brushes.Gray, "Invalid"));
            chart.Series.Add(Line(series.PointsLive, stroke, "Live"));
        }

        /// <summary>
        /// Each line binds Time as its category and Value as its value; the Tag marks the line's
        /// role so trackball handlers can tell main, min/max, invalid and live lines apart.
        /// </summary>
        private static LineSeries Line(IEnumerable points, System.Windows.Media.Brush stroke, string tag) => new()
        {
            ItemsSource = points,
            CategoryBinding = new PropertyNameDataPointBinding(nameof(ChartPointW.Time)),
            ValueBinding = new PropertyNameDataPointBinding(nameof(ChartPointW.Value)),
            Stroke = stroke,
            Tag = tag,
        };

        private void OnTrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            // When the trackball has no closest point, or its category is not a DateTime, every
            // readout is hidden.
            var category = (e.Context.ClosestDataPoint?.DataPoint as CategoricalDataPoint)?.Category;
            if (category is DateTime time) UpdateReadouts(time);
            else HideReadouts();
        }

        private void GridChart_MouseLeave(object sender, MouseEventArgs e)
        {
            HideReadouts();
        }

        private void UpdateReadouts(DateTime time)
        {
            UpdateReadouts(ChartsView, time);
            UpdateReadouts(Statuses, time);
        }
        /// <summary>
        /// Uses the model's TrackPointTolerance as the search limit, falling back to
        /// TimeSpan.MaxValue when there is no model.
        /// </summary>
        private void UpdateReadouts(ItemsControl chartsView, DateTime time)
        {
            // Панель показометров живёт внутри шаблона каждого графика, поэтому для синхронного перемещения
            // курсора проходим по всем графикам: у каждого своя ось, свои границы диапазона и свои координаты
            var maxResponse = (DataContext as SimpleGraphDocumentViewModel)?.TrackPointTolerance ?? TimeSpan.MaxValue;
            for (var i = 0; i < chartsView.Items.Count; i++)
            {
                var container = chartsView.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                // Containers not yet generated or not yet holding visual children are skipped,
                // since their template parts cannot be looked up.
                if (container == null || VisualTreeHelper.GetChildrenCount(container) == 0) continue;

                var template = container.ContentTemplate;
                if (template == null) continue;

                var chart = template.FindName("SeriesChart", container) as RadCartesianChart;
                if (chart == null) continue;

                var readout = template.FindName("TrackInfoReadout", container) as Border;
                if (readout == null) continue;

                var series = chart.DataContext as Series;
                if (series == null) continue;

                // Status series ask for the state in force at the time; value series ask for the
                // nearest point within the tolerance.
                var point = series.IsStatus
                    ? series.FindStatePoint(time)
                    : series.FindNearestPoint(time, maxResponse);
                // A chart with zero clip width has not been laid out, so its coordinates would be
                // meaningless; the readout and its marks are hidden.
                if (point == null || chart.PlotAreaClip.Width <= 0)
                {
                    HideReadout(template, container, readout);
                    continue;
                }

                // Gives the point's pixel position inside the chart, used both for the readout and
                // for the point mark.
                var position = chart.ConvertDataToPoint(new DataTuple(point.Time, point.Value));

                const double readoutWidth = 120d;
                const double readoutHeight = 40d;
                const double cursorOffset = 12d;
                // Before the readout's first layout its actual size is zero, so the 120 by 40
                // defaults stand in for placement.
                var readoutWidthActual = readout.ActualWidth > 0 ? readout.ActualWidth : readoutWidth;
                var readoutHeightActual = readout.ActualHeight > 0 ? readout.ActualHeight : readoutHeight;

                // Показометр сдвигается в сторону от линии:
                // вправо — если помещается в пределах области графика, иначе — влево
                var dockLeft = position.X + cursorOffset;
                // Example: chart width 500, point X 420, readout width 120 gives 432, and 432 +
                // 120 > 500, so the readout flips left to 420 − 120 − 12 = 288.
                if (dockLeft + readoutWidthActual > chart.ActualWidth)
                {
                    dockLeft = position.X - readoutWidthActual - cursorOffset;
                }
                dockLeft = Math.Max(dockLeft, 0);

                // по вертикали панель центрируется относительно точки и сдвигается в пределах области графика
                var dockTop = Math.Min(Math.Max(position.Y - readoutHeightActual / 2, 0),
                    Math.Max(chart.ActualHeight - readoutHeightActual, 0));

                // Example for the top: readout height 40 and chart height 300; point Y 10 gives
                // −10, clamped to 0; point Y 290 gives 270, capped at 260. The chart's own margin
                // is added because the readout is positioned in the template grid, not in the
                // chart.
                readout.Margin = new Thickness(chart.Margin.Left + dockLeft, chart.Margin.Top + dockTop, 0, 0);
                readout.Visibility = Visibility.Visible;

                PlaceMark(template, container, "TrackInfoPoint", chart, position.X, position.Y);
                // Max and min marks exist only while min/max lines are shown; otherwise they are
                // null, which hides their marks and text.
                var maxPoint = series.IsMinMaxVisible ? series.FindNearestMax(time, maxResponse) : null;
                var minPoint = series.IsMinMaxVisible ? series.FindNearestMin(time, maxResponse) : null;
                PlaceMark(template, container, "TrackInfoMaxPoint", chart, maxPoint);
                PlaceMark(template, container, "TrackInfoMinPoint", chart, minPoint);

                if (template.FindName("TrackInfoValue", container) is TextBlock valueText)
                {
                    // The prefix is used only for non-status series with min/max visible, when the
                    // main line is shown alongside its max and min.
                    var minMaxSuffix = series.IsMinMaxVisible && !series.IsStatus ? "средн. " : string.Empty;
                    // Unreliable points show a fixed placeholder; status values drop decimals,
                    // other values keep up to three decimals plus the unit.
                    valueText.Text = point.IsUnreliable ? "Н/д"
                        : series.IsStatus ? $"Состояние: {point.Value:0}" : $"{minMaxSuffix}{point.Value:0.0##}{series.Unit}";
                }

                if (template.FindName("TrackInfoMax", container) is TextBlock maxText)
                {
                    // Max and min text is cleared and collapsed together with its mark, so no
                    // stale value remains.
                    maxText.Text = maxPoint == null ? string.Empty : $"макс. {maxPoint.Value:0.0##}";
                    maxText.Visibility = maxPoint == null ? Visibility.Collapsed : Visibility.Visible;
                }

                if (template.FindName("TrackInfoMin", container) is TextBlock minText)
                {
                    minText.Text = minPoint == null ? string.Empty : $"мин. {minPoint.Value:0.0##}";
                    minText.Visibility = minPoint == null ? Visibility.Collapsed : Visibility.Visible;
                }

                if (template.FindName("TrackInfoTime", container) is TextBlock timeText)
                {
                    // Milliseconds appear only when nonzero: 12:00:05 versus 12:00:05.250.
                    timeText.Text = point.Time.Millisecond == 0 ? point.Time.ToString("HH:mm:ss") : point.Time.ToString("HH:mm:ss.fff");
                }
            }
        }

        /// <summary>
        /// Располагает маркер точки в области видимости графика.
        /// </summary>
        private static void PlaceMark(DataTemplate template, ContentPresenter container, string name, RadCartesianChart chart, double x, double y)
        {
            if (!(template.FindName(name, container) is Ellipse mark)) return;
            // Subtracting half the ellipse size centers the mark on the point, offset by the
            // chart's margin as the readout is.
            mark.Margin = new Thickness(chart.Margin.Left + x - mark.Width / 2, chart.Margin.Top + y - mark.Height / 2, 0, 0);
            mark.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Располагает маркер точки в области видимости графика, а отсутствие точки скрывает его.
        /// </summary>
        private static void PlaceMark(DataTemplate template, ContentPresenter container, string name, RadCartesianChart chart, ChartPointW point)
        {
            // A missing mark element is ignored, so templates without min/max marks still work.
            if (!(template.FindName(name, container) is Ellipse mark)) return;
            if (point == null)
            {
                mark.Visibility = Visibility.Collapsed;
                return;
            }

            var position = chart.ConvertDataToPoint(new DataTuple(point.Time, point.Value));
            mark.Margin = new Thickness(chart.Margin.Left + position.X - mark.Width / 2, chart.Margin.Top + position.Y - mark.Height / 2, 0, 0);
            mark.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Скрывает показометр и прячет все его маркеры.
        /// </summary>
        private static void HideReadout(DataTemplate template, ContentPresenter container, Border readout)
        {
            // Hides the three marks along with the panel so no dot remains after the cursor
            // leaves.
            readout.Visibility = Visibility.Collapsed;
            foreach (var name in new[] { "TrackInfoPoint", "TrackInfoMaxPoint", "TrackInfoMinPoint" })
            {
                if (template.FindName(name, container) is Ellipse mark) mark.Visibility = Visibility.Collapsed;
            }
        }

        private void HideReadouts()
        {
            HideReadouts(ChartsView);
            HideReadouts(Statuses);
        }

        private void HideReadouts(ItemsControl chartsView)
        {
            for (var i = 0; i < chartsView.Items.Count; i++)
            {
                // Walks containers as UpdateReadouts does, skipping ones not generated or empty.
                var container = chartsView.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                if (container == null || VisualTreeHelper.GetChildrenCount(container) == 0) continue;

                var readout = container.ContentTemplate?.FindName("TrackInfoReadout", container) as Border;
                if (readout != null) HideReadout(container.ContentTemplate, container, readout);
            }
        }

        public void ExportGraphToPNG(Stream fileStream)
        {
            // Exports the whole chart container grid, not one chart, into the caller's stream.
            ChartContainer.ExportToImage(fileStream, new System.Windows.Media.Imaging.PngBitmapEncoder());
        }

        private void Splitter_TouchMove(object sender, TouchEventArgs e)
        {
        }

        private void RadCartesianChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void RadCartesianChart_ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {

        }

        private void ChartTrackBallBehavior_PositionChanging(object sender, TrackBallPositionChangingEventArgs e)
        {

        }

        private void ChartTrackBallBehavior_TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            // Acts only when the trackball has a closest categorical point and at least one point
            // info.
            if (e.Context.ClosestDataPoint?.DataPoint as CategoricalDataPoint != null && e.Context.DataPointInfos.Count > 0)
            {
                var flag = true;

                for (var i = 0; i < e.Context.DataPointInfos.Count; i++)
                {
                    var isMinMax = e.Context.DataPointInfos[i].Series.Tag.ToString() == "MinMax";
                    var dateTime = (DateTime)(e.Context.DataPointInfos[i].DataPoint as CategoricalDataPoint).Category;
                    // If any point's time has milliseconds, the header becomes a fixed label and
                    // the loop stops; otherwise the first point's time becomes the header via
                    // DateTime.ToString.
                    if (dateTime.Millisecond != 0)
                    {
                        e.Header = "Мгновенные значения";
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    e.Header = ((DateTime)((e.Context.DataPointInfos[0].DataPoint as CategoricalDataPoint)
                        .Category)).ToString();
                }
            }
        }

        private void AllInOne_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads both chart views, so the same handler can serve either view's visibility
            // change.
            var mainGrid = ChartContainer;
            var allInOne = AllInOne;
            var multiChart = MultiChart;
            var converter = new GridLengthConverter();

            // When neither chart view is visible, row 0 collapses to 0 and row 1 takes all the
            // space; otherwise row 0 is star-sized and row 1 sizes to content.
            if (allInOne.IsVisible == false && multiChart.IsVisible == false)
            {
                mainGrid.RowDefinitions[0].Height = (GridLength)converter.ConvertFromString("0");
                mainGrid.RowDefinitions[1].Height = (GridLength)converter.ConvertFromString("*");
            }
            else
            {
                mainGrid.RowDefinitions[0].Height = (GridLength)converter.ConvertFromString("*");
                mainGrid.RowDefinitions[1].Height = (GridLength)converter.ConvertFromString("Auto");
            }
        }

        private void GridViewElement_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The scrolled grid's vertical offset is copied to every other table so rows stay
            // aligned across tables.
            var verticalScrollPosition = e.VerticalOffset;

            for (int i = 0; i < Tables.Items.Count; i++)
            {
                var gridCell = (ContentPresenter)Tables.ItemContainerGenerator.ContainerFromIndex(i);

                if (sender != gridCell)
                {
                    var gridElement = gridCell.ContentTemplate.FindName("GridViewElement", gridCell) as RadGridView;

                    if (gridElement != null)
                    {
                        // Uses the first ScrollViewer inside the grid; this throws if the grid has
                        // none.
                        gridElement.ChildrenOfType<ScrollViewer>().First().ScrollToVerticalOffset(verticalScrollPosition);
                    }
                }
            }
        }

        private void ClientGridTable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Returns early when there are no tables, the last container is not generated, or its
            // template has no grid.
            if (Tables.Items.Count == 0) return;

            var cont = (ContentPresenter)Tables.ItemContainerGenerator.ContainerFromIndex(Tables.Items.Count - 1);

            if (cont == null) return;

            var gridElement = cont.ContentTemplate.FindName("GridViewElement", cont) as RadGridView;

            if (gridElement == null) return;

            // Only the last table keeps a visible vertical scrollbar.
            gridElement.ChildrenOfType<ScrollViewer>().First().VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
        }

        private void Tables_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void Tables_IsVisibleChanged(object sender, RoutedEventArgs e) { }
    }
}
