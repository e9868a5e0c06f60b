/*
 * Code-behind that only loads the markup of the compact grid tools view.
 */
using System.Windows.Controls;

namespace AppBaseNs.UiServices
{
    public partial class GridToolsView2 : UserControl
    {
        public GridToolsView2()
        {
            InitializeComponent();
        }
    }
}
