/*
 * Code-behind for the time indicator view; the constructor only loads the XAML, leaving layout and
 * bindings to markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Логика взаимодействия для IndicatorTimeWidgetView.xaml
    /// </summary>
    public partial class IndicatorTimeWidgetView : UserControl
    {
        public IndicatorTimeWidgetView()
        {
            InitializeComponent();
        }
    }
}
