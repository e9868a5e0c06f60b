/*
 * Code-behind for the 2x1 indicator tile view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public partial class TmStatusIndicator2X1WidgetView : UserControl
    {
        /// <summary>
        /// Named by the ViewType attribute on TmStatusIndicator2X1WidgetViewModel.
        /// </summary>
        public TmStatusIndicator2X1WidgetView()
        {
            InitializeComponent();
        }
    }
}
