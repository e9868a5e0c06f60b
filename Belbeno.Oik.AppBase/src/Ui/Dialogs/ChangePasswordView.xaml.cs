/*
 * Code-behind for the password-change view, giving its view model read and clear access to the
 * text typed into the password control.
 */
namespace AppBaseNs.Ui.Dialogs;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for ChangePasswordView.xaml
/// </summary>
public partial class ChangePasswordView : UserControl
{
	public ChangePasswordView()
	{
		InitializeComponent();
	}

	internal string GetPassword()
	{
		return Password.Password;
	}

	internal void ClearPassword()
	{
		Password.Clear();
	}
}
