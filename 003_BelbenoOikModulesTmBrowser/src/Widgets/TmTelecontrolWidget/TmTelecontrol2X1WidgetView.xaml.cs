using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    /// <summary>
    /// Interaction logic for TmTelecontrol2X1WidgetView.xaml
    /// </summary>
    public partial class TmTelecontrol2X1WidgetView : UserControl
    {
        /// <summary>
        /// The constructor does not call InitializeComponent, so nothing from the XAML is loaded
        /// here.
        /// </summary>
        public TmTelecontrol2X1WidgetView()
        {
        }
    }
}
