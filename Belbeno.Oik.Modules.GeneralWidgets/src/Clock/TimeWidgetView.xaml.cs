/*
 * Code-behind for the time widget's view; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// TimeWidgetView.xaml 的交互逻辑
    /// </summary>
    public partial class TimeWidgetView : UserControl
    {
        public TimeWidgetView()
        {
            InitializeComponent();
        }
    }
}
