/*
 * WPF user control code-behind; the constructor only builds the element tree declared in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskStaticWidget
{
    public partial class FskStatic1X1WidgetView : UserControl
    {
        public FskStatic1X1WidgetView()
        {
            InitializeComponent();
        }
    }
}
