using System;
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    /// <summary>
    /// One parsed COMTRADE channel ready for plotting; the Y bounds and Step are filled only for
    /// analog channels.
    /// </summary>
    public class ComtradeChannel
    {
        public string Name { get; set; }
        public bool IsDigital { get; set; }
        public List<PlotInfo> DataSource { get; set; }

        public double YAxisMin { get; set; }
        public double YAxisMax { get; set; }
        public double Step { get; set; }
    }

    /// <summary>
    /// A single sample: timestamp and value.
    /// </summary>
    public class PlotInfo
    {
        public DateTime TimePoint { get; set; }
        public double Value { get; set; }
    }

    public static partial class ComtradeChannelExtensions
    {
        /// <summary>
        /// Sets the Y axis of an analog channel to its value range split into stepCount steps; a
        /// flat signal gets one unit either side of its value.
        /// </summary>
        public static void CalculateYAxisBounds(this ComtradeChannel channel, int stepCount)
        {
            if (channel.DataSource == null || channel.DataSource.Count == 0)
                return;
            var min = channel.DataSource.Min(p => p.Value);
            var max = channel.DataSource.Max(p => p.Value);
            if (min == max)
            {
                min -= 1;
                max += 1;
            }
            channel.YAxisMin = min;
            channel.YAxisMax = max;
            channel.Step = (max - min) / stepCount;
        }
    }
}
