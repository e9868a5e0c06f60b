using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением TmaScreenView.
    /// </summary>
    public partial class TmaScreenView : UserControl
    {
        public TmaScreenView()
        {
            InitializeComponent();
        }
    }
}
