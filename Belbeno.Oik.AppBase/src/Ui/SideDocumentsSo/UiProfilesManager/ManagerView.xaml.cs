/*
 * Code-behind for the UI profiles manager view. Beyond loading its XAML, it selects and focuses
 * the new-name box when ManagerVm opens the add dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager
{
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
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }
    }
}
