using System;
using System.Collections.Generic;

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
    }
}
