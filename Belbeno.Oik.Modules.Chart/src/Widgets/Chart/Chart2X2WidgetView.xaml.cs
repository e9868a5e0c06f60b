/*
 * Code-behind for a chart view whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
    /// <summary>
    /// Interaction logic for Chart2X2WidgetView.xaml
    /// </summary>
    public partial class Chart2X2WidgetView : UserControl
    {
        public Chart2X2WidgetView()
        {
            InitializeComponent();
        }
    }
}
