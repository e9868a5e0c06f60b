/*
 * Code-behind of a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace AppBaseNs.UiServices
{
    public partial class DialogPresenterView : UserControl
    {
        public DialogPresenterView()
        {
            InitializeComponent();
        }
    }
}
