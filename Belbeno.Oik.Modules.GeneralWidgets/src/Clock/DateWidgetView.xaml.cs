/*
 * Code-behind for the date widget's view; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// DateWidgetView.xaml 的交互逻辑
    /// </summary>
    public partial class DateWidgetView : UserControl
    {
        public DateWidgetView()
        {
            InitializeComponent();
        }
    }
}
