using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.MainMenu
{
    public partial class MainMenuView : UserControl
    {
        /// <summary>
        /// Calls InitializeComponent, so the XAML content is loaded into this control.
        /// </summary>
        public MainMenuView()
        {
            InitializeComponent();
        }
    }
}
