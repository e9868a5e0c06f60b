using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager
{
    /// <summary>
    /// Lets the view model move focus to the name box without referencing the concrete view type.
    /// </summary>
    public interface IUiProfilesManagerView { void SetFocusToNewNameTextBox(); }

    /// <summary>
    /// Interaction logic for ManagerView.xaml
    /// </summary>
    public partial class ManagerView : UserControl, IUiProfilesManagerView
    {

        public ManagerView()
        {
            InitializeComponent();
        }

        public void SetFocusToNewNameTextBox()
        {
            // Selecting before focusing lets typing replace any leftover text at once.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }
    }
}
