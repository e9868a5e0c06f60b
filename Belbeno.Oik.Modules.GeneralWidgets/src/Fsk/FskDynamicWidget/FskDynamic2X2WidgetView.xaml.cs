/*
 * Code-behind for a XAML user control whose constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskDynamicWidget
{
    public partial class FskDynamic2X2WidgetView : UserControl
    {
        public FskDynamic2X2WidgetView()
        {
            InitializeComponent();
        }
    }
}
