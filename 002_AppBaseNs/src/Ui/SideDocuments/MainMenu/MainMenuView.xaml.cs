using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.MainMenu
{
    public partial class MainMenuView : UserControl
    {
        /// <summary>
        /// Has no InitializeComponent call, so the XAML content is never loaded into this control.
        /// </summary>
        public MainMenuView()
        {
        }
    }
}
