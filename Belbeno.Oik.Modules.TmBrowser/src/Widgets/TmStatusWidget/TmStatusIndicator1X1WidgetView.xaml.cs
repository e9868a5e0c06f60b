/*
 * Code-behind for the 1x1 indicator tile view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public partial class TmStatusIndicator1X1WidgetView : UserControl
    {
        /// <summary>
        /// Named by the ViewType attribute on TmStatusIndicator1X1WidgetViewModel.
        /// </summary>
        public TmStatusIndicator1X1WidgetView()
        {
            InitializeComponent();
        }
    }
}
