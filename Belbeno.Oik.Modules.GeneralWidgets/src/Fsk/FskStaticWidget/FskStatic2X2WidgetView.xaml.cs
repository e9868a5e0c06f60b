/*
 * Code-behind whose constructor only loads the control's XAML-declared layout through the
 * generated InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskStaticWidget
{
    public partial class FskStatic2X2WidgetView : UserControl
    {
        public FskStatic2X2WidgetView()
        {
            InitializeComponent();
        }
    }
}
