/*
 * WPF view for the live-trend tile; the constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Sparkline
{
    public partial class SparklineWidgetView : UserControl
    {
        public SparklineWidgetView()
        {
            InitializeComponent();
        }
    }
}
