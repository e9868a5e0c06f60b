using System.Windows.Controls;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// Full-size view of the grid tools (GridToolsView2 is the compact one).
    /// </summary>
    public partial class GridToolsView : UserControl
    {
        public GridToolsView()
        {
            InitializeComponent();
        }
    }
}
