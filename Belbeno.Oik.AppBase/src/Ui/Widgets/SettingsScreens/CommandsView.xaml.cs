using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением CommandsView.
    /// </summary>
    public partial class CommandsView : UserControl
    {
        public CommandsView()
        {
            InitializeComponent();
        }
    }
}
