/*
 * WPF view for the frequency-response tile; the constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.GroupGraph
{
    public partial class GroupGraphWidgetView : UserControl
    {
        public GroupGraphWidgetView()
        {
            InitializeComponent();
        }
    }
}
