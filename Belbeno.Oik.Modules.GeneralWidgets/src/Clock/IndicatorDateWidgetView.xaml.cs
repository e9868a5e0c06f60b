/*
 * Code-behind for the date indicator widget's view; the constructor only loads the compiled XAML,
 * so layout and bindings live in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Clock
{
    /// <summary>
    /// Логика взаимодействия для IndicatorDateWidgetView.xaml
    /// </summary>
    public partial class IndicatorDateWidgetView : UserControl
    {
        public IndicatorDateWidgetView()
        {
            InitializeComponent();
        }
    }
}
