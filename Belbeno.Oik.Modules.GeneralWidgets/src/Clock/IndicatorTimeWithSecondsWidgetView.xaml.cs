/*
 * Code-behind for the time-with-seconds indicator view; the constructor only loads its XAML markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Логика взаимодействия для IndicatorTimeWithSecondsWidgetView.xaml
    /// </summary>
    public partial class IndicatorTimeWithSecondsWidgetView : UserControl
    {
        public IndicatorTimeWithSecondsWidgetView()
        {
            InitializeComponent();
        }
    }
}
