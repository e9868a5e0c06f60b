/*
 * Code-behind for the view that DocumentScreen picks in its constructor; it only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens
{
    /// <summary>
    /// Взаимодействия с представлением DocIdWithLookupView.
    /// </summary>
    public partial class DocIdWithLookupView : UserControl
    {
        public DocIdWithLookupView()
        {
            InitializeComponent();
        }
    }
}
