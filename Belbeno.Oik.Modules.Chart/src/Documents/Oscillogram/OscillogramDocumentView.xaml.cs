/*
 * Code-behind for the oscillogram view: it widens or narrows the chart for horizontal zoom, builds
 * each channel's line series when its data context changes, and returns the chart to stretching
 * once the container outgrows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    public partial class OscillogramDocumentView: UserControl, IOscillogramDocumentView
    {
        public OscillogramDocumentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Grows the width by 10 % of the actual width truncated to whole pixels, and only while
        /// below 7920: 1000 becomes 1100.
        /// </summary>
        public void IncWidth()
        {
            if (Chart.ActualWidth < 7920) Chart.Width = (int)Chart.ActualWidth * 1.1;
        }

        /// <summary>
        /// Shrinks by 10 % only while the chart is wider than its container, never below the
        /// container width: with container 800 and chart 850, 765 is too small, so the width
        /// becomes 800.
        /// </summary>
        public void DecWidth()
        {
            if (ChartContainer.ActualWidth < Chart.ActualWidth)
            {
                double newWidth = (int)Chart.ActualWidth * 0.9;
                if (newWidth > ChartContainer.ActualWidth)
                {
                    Chart.Width = newWidth;
                }
                else
                {
                    Chart.Width = ChartContainer.ActualWidth;
                }
            }
        }
        public void AddGraph(object dataset)
        {
        }

        /// <summary>
        /// A channel's chart draws its points over the vertical bounds the model worked out for it.
        /// </summary>
        private void ChannelChart_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Old series are removed first, so a data context that is not a ComtradeChannel leaves
            // the chart empty.
            var chart = (RadCartesianChart)sender;
            chart.Series.Clear();
            if (!(e.NewValue is ComtradeChannel channel)) return;
            // Bounds and step are set only for a non-empty range where max exceeds min; otherwise
            // the axis keeps its current settings.
            if (chart.VerticalAxis is LinearAxis axis && channel.YAxisMax > channel.YAxisMin)
            {
                axis.Minimum = channel.YAxisMin;
                axis.Maximum = channel.YAxisMax;
                axis.MajorStep = channel.Step;
            }
            // Points are bound by their TimePoint and Value properties.
            chart.Series.Add(new LineSeries
            {
                ItemsSource = channel.DataSource,
                CategoryBinding = new PropertyNameDataPointBinding(nameof(PlotInfo.TimePoint)),
                ValueBinding = new PropertyNameDataPointBinding(nameof(PlotInfo.Value)),
            });
        }

        private void ItemsControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Setting Width to NaN drops the explicit width so the chart stretches to fill the
            // container again.
            if (ChartContainer.ActualWidth > Chart.ActualWidth)
            {
                Chart.Width = double.NaN;
                Chart.HorizontalAlignment = HorizontalAlignment.Stretch;
            }
        }
    }
}
