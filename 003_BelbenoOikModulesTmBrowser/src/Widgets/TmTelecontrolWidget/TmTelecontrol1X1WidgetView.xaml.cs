using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    /// <summary>
    /// Interaction logic for TmTelecontrol1X1WidgetView.xaml
    /// </summary>
    public partial class TmTelecontrol1X1WidgetView : UserControl
    {
        /// <summary>
        /// The constructor does not call InitializeComponent, so nothing from the XAML is loaded
        /// here.
        /// </summary>
        public TmTelecontrol1X1WidgetView()
        {
        }
    }
}
