/*
 * WPF user control code-behind whose constructor only loads the layout from the paired XAML
 * markup.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskDynamicWidget
{
    public partial class FskDynamic1X1WidgetView : UserControl
    {
        public FskDynamic1X1WidgetView()
        {
            InitializeComponent();
        }
    }
}
