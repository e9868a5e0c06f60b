/*
 * Code-behind for the profiles manager view; SetFocusToNewNameTextBox selects the existing text
 * before focusing, so typing replaces it.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager;

public partial class UiProfilesManagerDocumentView : IUiProfilesManagerDocumentView
{
	public UiProfilesManagerDocumentView()
	{
		InitializeComponent();
	}

	public void SetFocusToNewNameTextBox()
	{
		NewNameTextBox.SelectAll();
		NewNameTextBox.Focus();
	}
}
