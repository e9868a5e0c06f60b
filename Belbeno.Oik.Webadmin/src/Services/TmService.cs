/*
 * Runs operator commands against a server connection chosen by pipe name. It can switch a status
 * point by telecontrol, or write a new value or code to an analog or accumulator point. Each
 * public method looks up the connection and stops with an error toast when the connection or the
 * needed right is missing. It then asks the user through the popup service before calling the
 * server API. Telecontrol first runs a script check, and the user can override a failed check only
 * with the bypass right.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Services;

public class TmService(IOikConnection oikConn, IPopupService popupService) : ITmService
{
	/// <summary>
	/// The gates run in order: connection, point flags and rights, the server's script check, then
	/// a user dialog. Any failure or cancel returns without sending a command.
	/// </summary>
	public async Task Telecontrol(TmStatus tmStatus, string pipeName, int? command = null)
	{
		var tmConn = oikConn.GetTmsConnection(pipeName);

		if (tmConn == null)
		{
			popupService.ShowToastError(string.Format(L.TmService__Error_NoConnection, pipeName));

			return;
		}

		// ValidateTelecontrol shows its own error toast when it returns false, so nothing more is
		// reported here.
		var hasTelecontrol = ValidateTelecontrol(tmStatus, tmConn.UserInfo.HasAccess(TmUserPermissions.Telecontrol));

		if (!hasTelecontrol)
		{
			return;
		}

		// An explicit command wins; otherwise the current state is toggled. For example, a status
		// that is off with no command gives 1 (turn on), and one that is on gives 0.
		var newStatus = command ?? (tmStatus.IsOff ? 1 : 0);
		// The server reports whether the script conditions allow the new state, plus a condition
		// list used to show each condition as met or not.
		var (isScriptMet, scriptConditions) = await tmConn.TmsApi.CheckTelecontrolScriptExplicitly(tmStatus, newStatus);
		bool canTelecontrolUnscripted = tmConn.UserInfo.HasAccess(TmUserPermissions.Telecontrol |
		                                                          TmUserPermissions.TelecontrolBypassScripts);

		// Only the two false cases handle an unmet script; the default case covers a met script
		// and asks a plain turn on/off confirmation.
		switch (isScriptMet)
		{
			case false when !canTelecontrolUnscripted:
			{
				// Without the bypass right the user only sees which conditions failed and cannot
				// go on.
				var toastContentFalse = scriptConditions.Select(c => "\n" +
					(c.IsConditionMet ? "✓" : "✘") + "   " + c.Text).ToList();
				var modelStatusFalse =
					new AlertDialogModel(L.TmService__Telecontrol_ScriptNotMet, "OK");
				modelStatusFalse.ExtraContent.AddRange(toastContentFalse);
				await popupService.AlertAsync(modelStatusFalse);

				return;
			}
			case false when canTelecontrolUnscripted:
			{
				var toastContentTrue = scriptConditions.Select(c => "\n" +
					(c.IsConditionMet ? "✓" : "✘") + "   " + c.Text).ToList();
				toastContentTrue.Add("⠀");
				toastContentTrue.Add(L.TmService__Telecontrol_IgnoreLock);

				var modelStatusTrue =
					new ConfirmDialogModel(L.TmService__Telecontrol_ScriptNotMet,
						L.TmService__Telecontrol_IssueWithOverride);
				modelStatusTrue.ExtraContent.AddRange(toastContentTrue);

				// A declined override ends here; a confirmed one breaks out and the override is
				// sent below.
				var confirmationTrue = await popupService.ConfirmAsync(modelStatusTrue);

				if (!confirmationTrue)
				{
					return;
				}

				break;
			}
			default:
			{
				var text = (newStatus == 1 ? L.TmService__Telecontrol_TurnOn : L.TmService__Telecontrol_TurnOff) +
				           " " + tmStatus.Name;
				var confirmation =
					await popupService.ConfirmAsync(new ConfirmDialogModel(text,
						L.TmService__Telecontrol_Issue));

				if (!confirmation)
				{
					return;
				}

				break;
			}
		}

		// This is reached with an unmet script only after the override was confirmed, and the
		// override is sent before the command itself.
		if (!isScriptMet)
		{
			await tmConn.TmsApi.OverrideTelecontrolScript();
		}

		var result = await tmConn.TmsApi.TelecontrolExplicitly(tmStatus, newStatus);

		switch (result)
		{
			case TmTelecontrolResult.ControlSuccess:
				popupService.ShowToast(L.TmService__Telecontrol_Issued);
				break;
			default:
				popupService.ShowToastError(string.Format(L.TmService__Telecontrol_Error, result.GetDescription()));
				break;
		}
	}

	/// <summary>
	/// Prompts for a new value prefilled with the current one, and writes it only after the user
	/// confirms and the text parses.
	/// </summary>
	public async Task SetAnalog(TmAnalog tmAnalog, string pipeName)
	{
		var tmConn = oikConn.GetTmsConnection(pipeName);

		if (tmConn == null)
		{
			popupService.ShowToastError(string.Format(L.TmService__Error_NoConnection, pipeName));

			return;
		}

		if (!tmConn.UserInfo.HasAccess(TmUserPermissions.SetData))
		{
			popupService.ShowToastError(L.TmService__SetAnalog_Error_NotEnoughRights);

			return;
		}

		var (isConfirmed, value) =
			await popupService.PromptAsync(new PromptDialogModel(
				string.Format(L.TmService__SetAnalog_InputNewValue, tmAnalog.Name), L.TmService__SetValue,
				tmAnalog.ValueString, PromptDialogModel.PromptType.Number));

		if (!isConfirmed)
		{
			return;
		}

		// Parsing uses the invariant culture, so a dot is the decimal separator whatever the
		// user's locale: "12.5" gives 12.5f.
		if (!float.TryParse(value, System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out var result))
		{
			popupService.ShowToastError(L.TmService__WrongValueFormat);

			return;
		}

		var (chan, iv, subAddr) = tmAnalog.TmAddr.GetTuple();
		await tmConn.TmsApi.SetAnalog(chan, iv, subAddr, result);
	}

	/// <summary>
	/// Same flow as SetAnalog, but writes a raw integer code, and the prompt is prefilled with the
	/// current code.
	/// </summary>
	public async Task SetAnalogByCode(TmAnalog tmAnalog, string pipeName)
	{
		var tmConn = oikConn.GetTmsConnection(pipeName);

		if (tmConn == null)
		{
			popupService.ShowToastError(string.Format(L.TmService__Error_NoConnection, pipeName));

			return;
		}

		if (!tmConn.UserInfo.HasAccess(TmUserPermissions.SetData))
		{
			popupService.ShowToastError(L.TmService__SetAnalog_Error_NotEnoughRights);

			return;
		}

		var (isConfirmed, value) =
			await popupService.PromptAsync(new PromptDialogModel(
				string.Format(L.TmService__SetAnalog_InputNewCode, tmAnalog.Name), L.TmService__SetAnalog_SetCode,
				$"{tmAnalog.Code}", PromptDialogModel.PromptType.Number));

		if (!isConfirmed)
		{
			return;
		}

		// NumberStyles.Any allows a decimal point, so "5.0" parses as 5, while "5.5" fails and
		// shows the code format error.
		if (!int.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,
				out var result))
		{
			popupService.ShowToastError(L.TmService__SetAnalog_WrongCodeFormat);

			return;
		}

		var (chan, iv, subAddr) = tmAnalog.TmAddr.GetTuple();
		await tmConn.TmsApi.SetAnalogByCode(chan, iv, subAddr, result);
	}

	public async Task SetAccum(TmAccum tmAccum, string pipeName)
	{
		var tmConn = oikConn.GetTmsConnection(pipeName);

		if (tmConn == null)
		{
			popupService.ShowToastError(string.Format(L.TmService__Error_NoConnection, pipeName));

			return;
		}

		if (!tmConn.UserInfo.HasAccess(TmUserPermissions.SetData))
		{
			popupService.ShowToastError(L.TmService__SetAnalog_Error_NotEnoughRights);

			return;
		}

		var (isConfirmed, value) =
			await popupService.PromptAsync(new PromptDialogModel(
				string.Format(L.TmService__SetAnalog_InputNewValue, tmAccum.Name), L.TmService__SetValue,
				tmAccum.ValueString, PromptDialogModel.PromptType.Number));

		if (!isConfirmed)
		{
			return;
		}

		if (!float.TryParse(value, System.Globalization.NumberStyles.Any,
				System.Globalization.CultureInfo.InvariantCulture, out var result))
		{
			popupService.ShowToastError(L.TmService__WrongValueFormat);

			return;
		}

		var (chan, iv, subAddr) = tmAccum.TmAddr.GetTuple();
		await tmConn.TmsApi.SetAccum(chan, iv, subAddr, result);
	}

	/// <summary>
	/// Checks run in a fixed order, and only the first failing check shows a toast. The point must
	/// support telecontrol and the user must hold the right. The point must also not be unreliable,
	/// invalid, IsS2Failure or manually blocked.
	/// </summary>
	bool ValidateTelecontrol(TmStatus tmStatus, bool canTelecontrol)
	{
		if (!tmStatus.HasTelecontrol)
		{
			popupService.ShowToastError(L.TmService__Telecontrol_Error_NoTelecontrol);

			return false;
		}

		if (!canTelecontrol)
		{
			popupService.ShowToastError(L.TmService__Telecontrol_Error_NotEnoughRights);

			return false;
		}

		if (tmStatus is { IsUnreliable: false, IsInvalid: false, IsS2Failure: false, IsManuallyBlocked: false })
		{
			return true;
		}

		popupService.ShowToastError(L.TmService__Telecontrol_Error_Unreliable);

		return false;
	}
}
