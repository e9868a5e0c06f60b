using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
    public partial class Chart12X8WidgetView : UserControl
    {
        /// <summary>
        /// The view has no code-behind logic; everything it shows comes through bindings.
        /// </summary>
        public Chart12X8WidgetView()
        {
            InitializeComponent();
        }
    }
}
