using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением DocIdView.
    /// </summary>
    public partial class DocIdView : UserControl
    {
        public DocIdView()
        {
            InitializeComponent();
        }
    }
}
