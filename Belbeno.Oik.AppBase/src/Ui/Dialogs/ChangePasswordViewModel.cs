/*
 * Dialog view model that asks for a new password. When the view loads, it keeps a typed reference
 * to that view. DoOk reads the text from the view, validates it, stores it in Password and closes
 * with true. DoCancel blanks Password and closes with false. Both commands dereference the stored
 * view, so OnViewLoaded must have run before either is invoked.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
namespace AppBaseNs.Ui.Dialogs;

using System.ComponentModel.Composition;

[Export(typeof (ChangePasswordViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ChangePasswordViewModel : Document
{
	ChangePasswordView? _view;
	string _errorMessage;

	public override DialogOptions GetDialogOptions() => new (DialogHeaderType.NormalHeader, false)
	{
		CloseWhenEnter = true, 
	};


	public string? Password { get; private set; }

	public string ErrorMessage { get { return _errorMessage; } private set { SetPropertyValue(ref _errorMessage, value); } }
	
	protected override void OnViewLoaded(object view)
	{
		_view = view as ChangePasswordView;
		// A view of any other type leaves _view null and throws here, so DoOk and DoCancel never
		// run against a missing view.
		ArgumentNullException.ThrowIfNull(_view, nameof(ChangePasswordView));
		base.OnViewLoaded(view);
	}

	public void DoOk()
	{
		// The previous message is cleared first so a successful attempt leaves no stale error.
		ErrorMessage = String.Empty;
		var newPassword = _view!.GetPassword();
		if (String.IsNullOrWhiteSpace(newPassword))
		{
			ErrorMessage = "Пароль не должен быть пустым";
			return;
		}
		// Blank and whitespace-only input is already rejected above; here "abc" (3 characters)
		// fails and "abcd" passes.
		if (newPassword.Length < 4)
		{
			ErrorMessage = "Пароль должен состоять хотя бы из четырех символов";
			return;
		}

		Password = _view.GetPassword();
		// The control is cleared only after the value has been copied into Password.
		_view.ClearPassword();
		TryClose(true);
	}

	public void DoCancel()
	{
		ErrorMessage = string.Empty;
		Password = string.Empty;
		_view!.ClearPassword();
		TryClose(false);
	}
}
