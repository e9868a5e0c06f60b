using System.Windows.Controls;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// View of SideScreen: a header with caption, size toggle and close button over the side document.
    /// </summary>
    public partial class SideScreenView : UserControl
    {
        public SideScreenView()
        {
            InitializeComponent();
        }
    }
}
