/*
 * Code-behind for the date-with-year indicator view; the constructor only loads its XAML markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Логика взаимодействия для IndicatorDateWithYearWidgetView.xaml
    /// </summary>
    public partial class IndicatorDateWithYearWidgetView : UserControl
    {
        public IndicatorDateWithYearWidgetView()
        {
            InitializeComponent();
        }
    }
}
