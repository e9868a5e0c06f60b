/*
 * Outcomes of a password check, with None as the default zero value.
 */
namespace AppBaseNs.Ui.Dialogs
{
	public enum CheckPasswordResult
	{
		None,
		Success,
		LogoutRequested
	}
}
