/*
 * Code-behind for the password-check view, letting its view model read and clear the password
 * control.
 */
namespace AppBaseNs.Ui.Dialogs;

using System.Windows.Controls;

public partial class CheckPasswordView : UserControl
{
	public CheckPasswordView()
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
