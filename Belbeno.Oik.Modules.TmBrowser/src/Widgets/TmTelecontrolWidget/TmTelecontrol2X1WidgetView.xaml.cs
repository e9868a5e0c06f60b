/*
 * Code-behind for the 2x1 telecontrol tile view; all behaviour lives in
 * TmTelecontrol2X1WidgetViewModel.
 */
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmTelecontrolWidget
{
    /// <summary>
    /// Interaction logic for TmTelecontrol2X1WidgetView.xaml
    /// </summary>
    public partial class TmTelecontrol2X1WidgetView : UserControl
    {
        public TmTelecontrol2X1WidgetView()
        {
            // Builds the XAML-defined content; without it the tile renders empty.
            InitializeComponent();
        }
    }
}
