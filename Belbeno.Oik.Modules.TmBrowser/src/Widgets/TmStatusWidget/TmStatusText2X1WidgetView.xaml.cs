/*
 * Code-behind for the 2x1 text tile view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
    public partial class TmStatusText2X1WidgetView : UserControl
    {
        /// <summary>
        /// Named by the ViewType attribute on TmStatusText2X1WidgetViewModel.
        /// </summary>
        public TmStatusText2X1WidgetView()
        {
            InitializeComponent();
        }
    }
}
