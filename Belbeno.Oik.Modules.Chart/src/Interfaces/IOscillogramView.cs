/*
 * View contract the oscillogram document uses to widen or narrow the chart and add graphs.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface IOscillogramView
    {
        void AddGraph(object dataset);
        void IncWidth();
        void DecWidth();
    }
}
