using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением CrView.
    /// </summary>
    public partial class CrView : UserControl
    {
        public CrView()
        {
            InitializeComponent();
        }
    }
}
