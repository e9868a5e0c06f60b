using System.Windows.Controls;

namespace AppBaseNs.Windows
{
    /// <summary>
    /// The login form (LoginViewModel): servers, user or smart-card certificate, password. The
    /// password stays in the view; the model reads and sets it through these methods.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        public string GetPassword() => PasswordBox.Password;

        public void SetPassword(string password) => PasswordBox.Password = password ?? string.Empty;

        public void ClearPassword() => PasswordBox.Clear();

        /// <summary>Closes the server history drop-downs, e.g. after a history item was applied.</summary>
        public void ClosePopups()
        {
            MainServerComboBox.IsDropDownOpen = false;
            BackupServerComboBox.IsDropDownOpen = false;
        }

        /// <summary>Focus on the password when a user is known, else on the first field.</summary>
        public void SetFocus()
        {
            if (!PasswordBox.Focus()) MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
        }
    }
}
