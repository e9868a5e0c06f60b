/*
 * Code-behind for the 1x1 telecontrol tile view; all behaviour lives in
 * TmTelecontrol1X1WidgetViewModel.
 */
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    /// <summary>
    /// Interaction logic for TmTelecontrol1X1WidgetView.xaml
    /// </summary>
    public partial class TmTelecontrol1X1WidgetView : UserControl
    {
        public TmTelecontrol1X1WidgetView()
        {
            // Builds the XAML-defined content; without it the tile renders empty.
            InitializeComponent();
        }
    }
}
