/*
 * Code-behind for the OpenDocTargetsScreen view; its only work is to load its XAML layout.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением OpenDocTargetsView.
    /// </summary>
    public partial class OpenDocTargetsView : UserControl
    {
        public OpenDocTargetsView()
        {
            InitializeComponent();
        }
    }
}
