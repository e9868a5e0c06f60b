/*
 * Code-behind for a Telerik chart view that fills a trackball info panel from the hovered data
 * points, sets the trackball header, exports the chart container as PNG, and keeps the grid layout
 * and table scrolling in step. OnTrackInfoUpdated reads the closest point's DateTime category and
 * value. It then scans the other series at that position by their Tag: an "Inv" series shows a
 * marker and suppresses min/max, and "MinMax" series fill the min and max fields relative to the
 * hovered value. The mouse-leave handler hides the panel, and the scroll handler copies one
 * table's vertical offset to every other table generated by the Tables items control.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph
{
    /// <summary>
    /// Interaction logic for SimpleGraphView.xaml
    /// </summary>
    public partial class SimpleGraphView : UserControl
    {
        public string test = "test";

        public SimpleGraphView()
        {
            InitializeComponent();
           
        }

      
        /// <summary>
        /// The panel is shown only when the closest point is categorical, and its Category must be
        /// a DateTime because it is cast directly; any other case hides the panel.
        /// </summary>
        private void OnTrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            
            if (e.Context.ClosestDataPoint != null && e.Context.ClosestDataPoint.DataPoint is CategoricalDataPoint
            category)
            {
                var time = (System.DateTime)category.Category;
                date.Text = time.ToString();
                double priceClose = category.Value.Value;
                // The default DateTime.ToString output has no milliseconds, so they are appended
                // as three digits when present; for example, a Millisecond of 7 adds ".007".
                if (time.Millisecond != 0)
                {
                    date.Text += "."+ time.Millisecond.ToString("000");
                }
                // The "0.0##" format gives one to three decimals: 50 becomes "50.0" and 49.98765
                // becomes "49.988".
                this.value.Text = priceClose.ToString("0.0##");
                bool minMaxExist = false;
                // The marker is reset on every update, so it only stays visible when an "Inv"
                // series is found this time.
                textInv.Visibility = Visibility.Collapsed;

                for (int i=0; i<e.Context.DataPointInfos.Count; i++)
                {
                    DataPointInfo infos = e.Context.DataPointInfos[i];
                    // Every series reported at the trackball position needs a non-null Tag,
                    // because ToString is called on it for both tag checks.
                    if (infos.Series.Tag.ToString() == "Inv")
                    {
                        textInv.Visibility = Visibility.Visible;
                        // An "Inv" series takes precedence: the scan stops and min/max are hidden,
                        // even if a MinMax point was already read.
                        minMaxExist = false;
                        break;
                    }
                    if (infos.Series.Tag.ToString() == "MinMax")
                    {
                        CategoricalDataPoint point = infos.DataPoint as CategoricalDataPoint;
                        if (point != null)
                        {
                            double priceClose_new = point.Value.Value;
                            // Each MinMax value is compared with the hovered value. If the hovered
                            // value is 50.0 and the MinMax points are 49.9 and 50.1, min shows
                            // "49.9" and max shows "50.1". An equal value changes neither text but
                            // still marks min/max as present, so text from an earlier update can
                            // remain.
                            if (priceClose < priceClose_new)
                            { max.Text = priceClose_new.ToString("0.0##"); }
                            if (priceClose > priceClose_new)
                            { min.Text = priceClose_new.ToString("0.0##"); }
                            minMaxExist = true;
                        }
                    }
                } 

                if (minMaxExist)
                {
                    textMin.Visibility = Visibility.Visible;
                    textMax.Visibility = Visibility.Visible;
                    min.Visibility = Visibility.Visible;
                    max.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the fields' layout space reserved, so the
                    // panel does not resize.
                    textMin.Visibility = Visibility.Hidden;
                    textMax.Visibility = Visibility.Hidden;
                    min.Visibility = Visibility.Hidden;
                    max.Visibility = Visibility.Hidden;
                }
                TrackBallInfo.Visibility = Visibility.Visible;
            }
            else
            {
                TrackBallInfo.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Renders ChartContainer, not only a chart, into the caller's stream as PNG; the caller
        /// opens and disposes the stream.
        /// </summary>
        public void ExportGraphToPNG(Stream fileStream)
        {
            ExportExtensions.ExportToImage(this.ChartContainer, fileStream,new PngBitmapEncoder());
        }
        private void Splitter_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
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
        /// <summary>
        /// If any point at the trackball position has a non-zero millisecond, the header becomes
        /// the fixed instantaneous-values text. Otherwise it is the first point's timestamp. Each
        /// point must be categorical with a DateTime category.
        /// </summary>
        private void ChartTrackBallBehavior_TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            var f = (e.Context.ClosestDataPoint == null ? null : e.Context.ClosestDataPoint.DataPoint as CategoricalDataPoint);
            
            if (f != null && (e.Context.DataPointInfos.Count>0)) {
                bool total = true;
                for (int i = 0; i < e.Context.DataPointInfos.Count; i++)
                {
                    var infos = e.Context.DataPointInfos[i];
                    CategoricalDataPoint point = infos.DataPoint as CategoricalDataPoint;
                    var time = (System.DateTime)point.Category;
                    if (time.Millisecond != 0) { e.Header = "Мгновенные значения"; total = false; break; }
                }
                if (total)
                {
                    e.Header = ((System.DateTime)(e.Context.DataPointInfos[0].DataPoint as CategoricalDataPoint).Category).ToString();
                }
            }
        }
       
        private void GridChart_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TrackBallInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// When both AllInOne and MultiChart are hidden, row 0 shrinks to zero and row 1 takes all
        /// the space. Otherwise row 0 takes the remaining space and row 1 sizes to its content.
        /// </summary>
        private void AllInOne_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = this.ChartContainer;
            var chart = this.AllInOne;
            var mcart = this.MultiChart;

            GridLengthConverter lConvertLen = new GridLengthConverter();

            if (!chart.IsVisible && !mcart.IsVisible)
                {
                    grid.RowDefinitions[0].Height = (GridLength)lConvertLen.ConvertFromString("0"); 
                    grid.RowDefinitions[1].Height = (GridLength)lConvertLen.ConvertFromString("*");
                }
                else
                {
                    grid.RowDefinitions[0].Height = (GridLength)lConvertLen.ConvertFromString("*");
                    grid.RowDefinitions[1].Height = (GridLength)lConvertLen.ConvertFromString("Auto");
                }
        }
        /// <summary>
        /// The sender is compared with each generated container so the table being scrolled is
        /// skipped. Every other table whose template holds a GridViewElement is moved to the same
        /// offset.
        /// </summary>
        private void GridViewElement_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var offset = e.VerticalOffset;
            for (int i = 0; i < Tables.Items.Count; i++)
            {
                var container = Tables.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                if (sender == container)
                {
                    continue;
                }
                if (container.ContentTemplate.FindName("GridViewElement", container) is RadGridView gridViewElement)
                {
                    gridViewElement.ChildrenOfType<ScrollViewer>().First().ScrollToVerticalOffset(offset);
                }
            }
        }
        private void Tables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Tables_IsVisibleChanged(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Forces the vertical scrollbar of the last table to be visible. It returns early when
        /// there are no items, when the last container is not generated yet, or when its template
        /// has no GridViewElement.
        /// </summary>
        private void ClientGridTable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Tables.Items.Count == 0)
            {
                return;
            }
            var lastItem = Tables.ItemContainerGenerator.ContainerFromIndex(Tables.Items.Count - 1) as ContentPresenter;
            if (lastItem == null)
            {
                return;
            }
            if (lastItem.ContentTemplate.FindName("GridViewElement", lastItem) is RadGridView gridViewElement == false)
            {
                return;
            }
            gridViewElement.ChildrenOfType<ScrollViewer>().First().VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
        }
    }
}
