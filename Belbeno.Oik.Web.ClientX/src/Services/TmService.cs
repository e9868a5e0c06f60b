/*
 * Runs the client-side workflow for operator commands on status and analog points. Each public
 * method checks the user's rights through the infrastructure service, collects input or
 * confirmation through its dialogs, calls the matching HTTP API method, and reports the outcome as
 * a success or error toast. Control and regulation commands first ask the API whether the control
 * script is met. If it is not, users with the override permission may confirm sending anyway, and
 * that choice is passed to the API as an override flag. Their sending helpers retry behind a
 * password prompt whenever the API throws TelecontrolPasswordRequiredException. Switching a status
 * that is not currently on is also checked against the topology terminals of an optional tob,
 * which may add one more confirmation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

/// <summary>
/// Keeps no state of its own beyond the two injected services. Public methods report permission,
/// validation and send failures through toasts rather than through return values.
/// </summary>
public class TmService : ITmService
{
    /// <summary>
    /// Supplies permission checks, user settings, every dialog kind used here (alert, confirm,
    /// prompt, select) and the toasts, so every user-facing step in this class goes through it.
    /// </summary>
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Carries the server calls: script checks, the commands themselves, password submission and
    /// topology lookups.
    /// </summary>
    private readonly IOikHttpApi _api;

    public TmService(IInfrastructure infr, IOikHttpApi api)
    {
        _infr = infr;
        _api = api;
    }

    public async Task Telecontrol(TmStatus tmStatus, Tob tob = null)
    {
        // Each validation failure already shows its own toast, so this method just stops.
        if (!ValidateTelecontrol(tmStatus)) return;

        // Sends the opposite of the current state. A status reporting off gets On; any other state
        // gets Off.
        var command = tmStatus.IsOff ? TmControlCommand.On : TmControlCommand.Off;
        // The API returns whether the control script allows this command, plus per-condition
        // results that the dialogs below list.
        var (isScriptMet, conditions) = await _api.CheckControlScript(tmStatus, command);
        // Becomes true only when the user explicitly confirms issuing despite an unmet script, and
        // is then forwarded to the send call.
        bool overrideScript = false;

        if (!isScriptMet)
        {
            // Without the override permission an unmet script is final: the user sees the
            // conditions in an alert and nothing is sent.
            if (!_infr.CanUser(UserPermissions.TelecontrolWithoutControlScript))
            {
                // Each condition becomes its own entry: a newline, a check mark if met or a cross
                // if not, three spaces, then the condition text. For example, an unmet condition
                // with text A yields a newline, ✘, three spaces and A.
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                var alertModel = new AlertDialogModel(LocalizedStrings.TmService__Telecontrol_ScriptNotMet, "OK");
                alertModel.ExtraContent.AddRange(conditionsText);
                await _infr.AlertAsync(alertModel);
                return;
            }
            else
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                // After the condition lines, one extra entry and then the ignore-lock notice are
                // appended, so the override warning comes after the list.
                conditionsText.Add("⠀");
                conditionsText.Add(LocalizedStrings.TmService__Telecontrol_IgnoreLock);
                var confirmModel = new ConfirmDialogModel(LocalizedStrings.TmService__Telecontrol_ScriptNotMet,
                    LocalizedStrings.TmService__Telecontrol_IssueCommandWhenLocked);
                confirmModel.ExtraContent.AddRange(conditionsText);
                var confirmScriptResult = await _infr.ConfirmAsync(confirmModel);
                // The flag takes the confirmation answer directly, and a declined dialog returns
                // on the next line, so it is only ever used as true.
                overrideScript = confirmScriptResult;
                if (!confirmScriptResult) return;
            }
        }
        else
        {
            // The confirm title is the on or off command caption that matches the chosen command,
            // one space, then the point name.
            string commandName = (command == TmControlCommand.On
                                     ? tmStatus.CaptionCommandOn
                                     : tmStatus.CaptionCommandOff) + " " +
                                 tmStatus.Name;
            var confirmModel = new ConfirmDialogModel(
                commandName, LocalizedStrings.Button_IssueCommand);
            var confirmResult = await _infr.ConfirmAsync(confirmModel);
            if (!confirmResult) return;
        }

        // Runs after the command has been confirmed, so any topology warning is a second
        // confirmation. Declining it ends the flow with nothing sent.
        if (!await ConfirmSwitchIsAllowedByTopology(tmStatus, tob))
            return;
        
        await EnsureTelecontrolCommandSent(tmStatus, command, overrideScript);
    }

    /// <summary>
    /// Sends the command once. On a password-required rejection it calls itself with
    /// requirePassword set; that call prompts for the password, submits it, and then sends again.
    /// </summary>
    private async Task EnsureTelecontrolCommandSent(TmStatus tmStatus, TmControlCommand command, bool overrideScript,
        bool requirePassword = false)
    {
        // Only the recursive call takes this branch, so the first attempt is always made without a
        // password.
        if (requirePassword)
        {
            // The password prompt starts empty, and cancelling it ends the flow with no toast.
            var (passwordOk, password) = await _infr.PromptAsync(
                new PromptDialogModel(LocalizedStrings.TmService__Telecontrol_PasswordRequiredMessage,
                    LocalizedStrings.TmService__Telecontrol_IssueCommandWithPassword,
                    "",
                    PromptDialogModel.PromptType.Password));
            if (!passwordOk)
                return;
            // This call sits outside the try block. An exception from it leaves the method and
            // reaches the caller instead of becoming a toast.
            await _api.InputTelecontrolPassword(password);
        }

        try
        {
            // The success toast appears only when this call completes without throwing.
            await _api.Telecontrol(tmStatus, command, overrideScript);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (TelecontrolPasswordRequiredException)
        {
            // A retry that is rejected again for the password recurses once more. The user is
            // prompted repeatedly until the send succeeds, fails for another reason, or the prompt
            // is cancelled.
            await EnsureTelecontrolCommandSent(tmStatus, command, overrideScript, requirePassword: true);
        }
        catch (System.Exception ex)
        {
            // Any other failure becomes an error toast, with the exception message placed into the
            // localized format string.
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, so the user sees exactly one
    /// error toast naming that reason.
    /// </summary>
    private bool ValidateTelecontrol(TmStatus tmStatus)
    {
        if (!tmStatus.HasTelecontrol)
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Telecontrol_ValidationError_StatusHasNoTelecontrol);
            return false;
        }

        if (!_infr.CanUser(UserPermissions.Telecontrol))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Telecontrol_ValidationError_Forbidden);
            return false;
        }

        // Any one of these quality flags blocks control. Unlike ValidateTeleregulate, this check
        // also includes IsS2Failure.
        if (tmStatus.IsUnreliable || tmStatus.IsInvalid || tmStatus.IsS2Failure || tmStatus.IsManuallyBlocked)
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Telecontrol_ValidationError_Unreliable);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Prompts for an integer code, checks the analog's control script, and sends. When the script
    /// is met there is no further confirmation; the value prompt is the only one.
    /// </summary>
    public async Task TeleregulateByCode(TmAnalog tmAnalog)
    {
        if (!ValidateTeleregulate(tmAnalog)) return;

        // The numeric prompt is prefilled with the analog's current value string.
        var (valueOk, value) = await _infr.PromptAsync(
            new PromptDialogModel(string.Format(LocalizedStrings.TmService__Teleregulate_ByCodeMessage, tmAnalog.Name),
                LocalizedStrings.Button_IssueCommand,
                tmAnalog.ValueString,
                PromptDialogModel.PromptType.Numeric));
        if (!valueOk) return;

        // int.TryParse here uses the current culture and integer style. "12" yields 12, while
        // "12.5" or an empty entry is rejected with an error toast before any server call.
        if (!int.TryParse(value, out int code))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Teleregulate_ValidationError_InvalidCodeInput);
            return;
        }

        // The analog script check takes no command argument, unlike the status call in
        // Telecontrol.
        var (isScriptMet, conditions) = await _api.CheckControlScript(tmAnalog);
        bool overrideScript = false;

        if (!isScriptMet)
        {
            if (!_infr.CanUser(UserPermissions.TelecontrolWithoutControlScript))
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                var alertModel = new AlertDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet, "OK");
                alertModel.ExtraContent.AddRange(conditionsText);
                await _infr.AlertAsync(alertModel);
                return;
            }
            else
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                conditionsText.Add("⠀");
                conditionsText.Add(LocalizedStrings.TmService__Teleregulate_IgnoreLock);
                var confirmModel = new ConfirmDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWhenLocked);
                confirmModel.ExtraContent.AddRange(conditionsText);
                var confirmScriptResult = await _infr.ConfirmAsync(confirmModel);
                overrideScript = confirmScriptResult;
                if (!confirmScriptResult) return;
            }
        }

        // Only reached when the script is met or the override was confirmed; overrideScript
        // records which.
        await EnsureTeleregulateByCodeCommandSent(tmAnalog, code, overrideScript);
    }

    /// <summary>
    /// Follows the same password-retry pattern as EnsureTelecontrolCommandSent and carries the
    /// parsed code unchanged through each retry.
    /// </summary>
    private async Task EnsureTeleregulateByCodeCommandSent(TmAnalog tmAnalog, int code, bool overrideScript,
        bool requirePassword = false)
    {
        if (requirePassword)
        {
            var (passwordOk, password) = await _infr.PromptAsync(
                new PromptDialogModel(LocalizedStrings.TmService__Teleregulate_PasswordRequiredMessage,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWithPassword,
                    "",
                    PromptDialogModel.PromptType.Password));
            if (!passwordOk)
                return;
            await _api.InputTelecontrolPassword(password);
        }

        try
        {
            await _api.TeleregulateByCode(tmAnalog, code, overrideScript);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (TelecontrolPasswordRequiredException)
        {
            await EnsureTeleregulateByCodeCommandSent(tmAnalog, code, overrideScript, requirePassword: true);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Follows the same flow as TeleregulateByCode, except that the input is parsed as a float.
    /// </summary>
    public async Task TeleregulateByValue(TmAnalog tmAnalog)
    {
        if (!ValidateTeleregulate(tmAnalog)) return;

        var (valueOk, value) = await _infr.PromptAsync(
            new PromptDialogModel(string.Format(LocalizedStrings.TmService__Teleregulate_ByValueMessage, tmAnalog.Name),
                LocalizedStrings.Button_IssueCommand,
                tmAnalog.ValueString,
                PromptDialogModel.PromptType.Numeric));
        if (!valueOk) return;

        // Parsing uses the invariant culture with NumberStyles.Any, so '.' is the decimal
        // separator and "12.5" gives 12.5. A comma is read as a group separator, so "12,5" gives
        // 125.
        if (!float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out float floatValue))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Teleregulate_ValidationError_InvalidValueInput);
            return;
        }

        // The script is checked only after the value has parsed, so bad input never reaches the
        // server.
        var (isScriptMet, conditions) = await _api.CheckControlScript(tmAnalog);
        bool overrideScript = false;

        if (!isScriptMet)
        {
            if (!_infr.CanUser(UserPermissions.TelecontrolWithoutControlScript))
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                var alertModel = new AlertDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet, "OK");
                alertModel.ExtraContent.AddRange(conditionsText);
                await _infr.AlertAsync(alertModel);
                return;
            }
            else
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                conditionsText.Add("⠀");
                conditionsText.Add(LocalizedStrings.TmService__Teleregulate_IgnoreLock);
                var confirmModel = new ConfirmDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWhenLocked);
                confirmModel.ExtraContent.AddRange(conditionsText);
                var confirmScriptResult = await _infr.ConfirmAsync(confirmModel);
                overrideScript = confirmScriptResult;
                if (!confirmScriptResult) return;
            }
        }

        await EnsureTeleregulateByValueCommandSent(tmAnalog, floatValue, overrideScript);
    }

    /// <summary>
    /// Uses the password-retry pattern, passing the same float value and override flag on every
    /// attempt.
    /// </summary>
    private async Task EnsureTeleregulateByValueCommandSent(TmAnalog tmAnalog, float value, bool overrideScript,
        bool requirePassword = false)
    {
        if (requirePassword)
        {
            var (passwordOk, password) = await _infr.PromptAsync(
                new PromptDialogModel(LocalizedStrings.TmService__Teleregulate_PasswordRequiredMessage,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWithPassword,
                    "",
                    PromptDialogModel.PromptType.Password));
            if (!passwordOk)
                return;
            await _api.InputTelecontrolPassword(password);
        }

        try
        {
            await _api.TeleregulateByValue(tmAnalog, value, overrideScript);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (TelecontrolPasswordRequiredException)
        {
            await EnsureTeleregulateByValueCommandSent(tmAnalog, value, overrideScript, requirePassword: true);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Step commands take no input. When the script is met, a plain confirmation naming the analog
    /// is shown instead of a value prompt.
    /// </summary>
    public async Task TeleregulateByStepDown(TmAnalog tmAnalog)
    {
        if (!ValidateTeleregulate(tmAnalog)) return;

        var (isScriptMet, conditions) = await _api.CheckControlScript(tmAnalog);
        bool overrideScript = false;

        if (!isScriptMet)
        {
            if (!_infr.CanUser(UserPermissions.TelecontrolWithoutControlScript))
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                var alertModel = new AlertDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet, "OK");
                alertModel.ExtraContent.AddRange(conditionsText);
                await _infr.AlertAsync(alertModel);
                return;
            }
            else
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                conditionsText.Add("⠀");
                conditionsText.Add(LocalizedStrings.TmService__Teleregulate_IgnoreLock);
                var confirmModel = new ConfirmDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWhenLocked);
                confirmModel.ExtraContent.AddRange(conditionsText);
                var confirmScriptResult = await _infr.ConfirmAsync(confirmModel);
                overrideScript = confirmScriptResult;
                // Declining the override here ends the flow before any step command is sent.
                if (!confirmScriptResult) return;
            }
        }
        else
        {
            var result = await _infr.ConfirmAsync(
                new ConfirmDialogModel(string.Format(LocalizedStrings.TmService__Teleregulate_ByStepDownMessage, tmAnalog.Name),
                    LocalizedStrings.Button_IssueCommand));
            // Declining the ordinary confirmation also ends the flow with no toast.
            if (!result) return;
        }

        await EnsureTeleregulateByStepDownCommandSent(tmAnalog, overrideScript);
    }

    /// <summary>
    /// Password-retry sender for the step-down command; only the analog and the override flag are
    /// carried through.
    /// </summary>
    private async Task EnsureTeleregulateByStepDownCommandSent(TmAnalog tmAnalog, bool overrideScript,
        bool requirePassword = false)
    {
        if (requirePassword)
        {
            var (passwordOk, password) = await _infr.PromptAsync(
                new PromptDialogModel(LocalizedStrings.TmService__Teleregulate_PasswordRequiredMessage,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWithPassword,
                    "",
                    PromptDialogModel.PromptType.Password));
            if (!passwordOk)
                return;
            await _api.InputTelecontrolPassword(password);
        }

        try
        {
            await _api.TeleregulateByStepDown(tmAnalog, overrideScript);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (TelecontrolPasswordRequiredException)
        {
            await EnsureTeleregulateByStepDownCommandSent(tmAnalog, overrideScript: overrideScript,
                requirePassword: true);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Mirrors TeleregulateByStepDown, using the step-up message and API call.
    /// </summary>
    public async Task TeleregulateByStepUp(TmAnalog tmAnalog)
    {
        if (!ValidateTeleregulate(tmAnalog)) return;

        var (isScriptMet, conditions) = await _api.CheckControlScript(tmAnalog);
        bool overrideScript = false;

        if (!isScriptMet)
        {
            if (!_infr.CanUser(UserPermissions.TelecontrolWithoutControlScript))
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                var alertModel = new AlertDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet, "OK");
                alertModel.ExtraContent.AddRange(conditionsText);
                await _infr.AlertAsync(alertModel);
                return;
            }
            else
            {
                var conditionsText = conditions.Select(c => "\n" + (c.IsConditionMet ? "✓" : "✘") + "   " + c.Text)
                    .ToList();
                conditionsText.Add("⠀");
                conditionsText.Add(LocalizedStrings.TmService__Teleregulate_IgnoreLock);
                var confirmModel = new ConfirmDialogModel(LocalizedStrings.TmService__Teleregulate_ScriptNotMet,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWhenLocked);
                confirmModel.ExtraContent.AddRange(conditionsText);
                var confirmScriptResult = await _infr.ConfirmAsync(confirmModel);
                overrideScript = confirmScriptResult;
                if (!confirmScriptResult) return;
            }
        }
        else
        {
            var result = await _infr.ConfirmAsync(
                new ConfirmDialogModel(string.Format(LocalizedStrings.TmService__Teleregulate_ByStepUpMessage, tmAnalog.Name),
                    LocalizedStrings.Button_IssueCommand));
            if (!result) return;
        }

        await EnsureTeleregulateByStepUpCommandSent(tmAnalog, overrideScript);
    }

    /// <summary>
    /// Password-retry sender for the step-up command, with the same prompt and retry behaviour as
    /// the other senders.
    /// </summary>
    private async Task EnsureTeleregulateByStepUpCommandSent(TmAnalog tmAnalog, bool overrideScript,
        bool requirePassword = false)
    {
        if (requirePassword)
        {
            var (passwordOk, password) = await _infr.PromptAsync(
                new PromptDialogModel(LocalizedStrings.TmService__Teleregulate_PasswordRequiredMessage,
                    LocalizedStrings.TmService__Teleregulate_IssueCommandWithPassword,
                    "",
                    PromptDialogModel.PromptType.Password));
            if (!passwordOk)
                return;
            await _api.InputTelecontrolPassword(password);
        }

        try
        {
            await _api.TeleregulateByStepUp(tmAnalog, overrideScript);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (TelecontrolPasswordRequiredException)
        {
            await EnsureTeleregulateByStepUpCommandSent(tmAnalog, overrideScript: overrideScript,
                requirePassword: true);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Follows the same ordered checks as ValidateTelecontrol. The permission check uses the same
    /// Telecontrol right, and the quality check leaves out the S2 failure flag.
    /// </summary>
    private bool ValidateTeleregulate(TmAnalog tmAnalog)
    {
        if (!tmAnalog.HasTeleregulation)
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Teleregulate_ValidationError_AnalogHasNoTeleregulate);
            return false;
        }

        if (!_infr.CanUser(UserPermissions.Telecontrol))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Teleregulate_ValidationError_Forbidden);
            return false;
        }

        if (tmAnalog.IsUnreliable || tmAnalog.IsInvalid || tmAnalog.IsManuallyBlocked)
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Teleregulate_ValidationError_Unreliable);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires ManualCommands. No script check, confirmation or password step applies to this
    /// command.
    /// </summary>
    public async Task SetNormalStatus(TmStatus tmStatus, TmCommandNormalStatus command)
    {
        if (!_infr.CanUser(UserPermissions.ManualCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SetNormalStatus_Forbidden);
            return;
        }

        try
        {
            await _api.SetNormalStatus(tmStatus, command);
            // The local object is updated only after the API call succeeds. The command's numeric
            // value is stored as a short, so the local copy matches what was sent.
            tmStatus.NormalStatus = (short)command;
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Returns true to proceed and false when the user declines a topology warning. A lookup that
    /// fails, returns no terminals, or matches no rule lets the switch proceed.
    /// </summary>
    private async Task<bool> ConfirmSwitchIsAllowedByTopology(TmStatus tmStatus, Tob tob)
    {
        // A status that is already on is not checked, so the check applies only while the status
        // is not on.
        if (tmStatus.IsOn) 
            return true;

        // Without a tob there are no terminals to inspect.
        if (tob == null) 
            return true;

        List<CimTopologyStatus> singleTerminalStatuses;
        try
        {
            singleTerminalStatuses = await _api.GetModelTopologyTerminalsStatus(tob);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.TmService__Topology_RequestError, ex.Message));
            // A failed lookup is reported, but it does not block the command; the method returns
            // true as if no warning applied.
            return true;
        }

        if (singleTerminalStatuses.Count == 0)
            return true;

        // For tob types 54 and 398 only the first terminal is inspected, whatever the length of
        // the list.
        if (tob.Type == 54 || tob.Type == 398)
        {
            var terminalStatus = singleTerminalStatuses.ElementAt(0);
            // HasFlag is a bitwise test, so other flags set alongside IsVoltaged make no
            // difference.
            if (terminalStatus.HasFlag(CimTopologyStatus.IsVoltaged))
            {
                return await _infr.ConfirmAsync(new ConfirmDialogModel(
                    LocalizedStrings.TmService__Topology_GroundingOnVoltagedLine,
                    LocalizedStrings.TmService__Topology_SwitchAnyway));
            }
        }
        else if (singleTerminalStatuses.Count == 2)
        {
            // Other tob types are checked only when exactly two terminals are returned; a list of
            // one, three or more terminals lets the switch proceed.
            var firstTerminalStatus = singleTerminalStatuses.ElementAt(0);
            var secondTerminalStatus = singleTerminalStatuses.ElementAt(1);

            // Warns when exactly one side is grounded, either the first grounded and the second
            // not or the reverse. Both grounded or neither grounded does not trigger this dialog.
            if (firstTerminalStatus.HasFlag(CimTopologyStatus.IsGrounded) && !secondTerminalStatus.HasFlag(CimTopologyStatus.IsGrounded)
                || secondTerminalStatus.HasFlag(CimTopologyStatus.IsGrounded) && !firstTerminalStatus.HasFlag(CimTopologyStatus.IsGrounded))
            {
                return await _infr.ConfirmAsync(new ConfirmDialogModel(
                    LocalizedStrings.TmService__Topology_SwitchOnGroundedLine,
                    LocalizedStrings.TmService__Topology_SwitchAnyway));
            }

            // Reached only when the grounding test did not fire, so at most one topology dialog is
            // shown per call. This one appears when both terminals are voltaged.
            if (firstTerminalStatus.HasFlag(CimTopologyStatus.IsVoltaged) && secondTerminalStatus.HasFlag(CimTopologyStatus.IsVoltaged))
            {
                return await _infr.ConfirmAsync(new ConfirmDialogModel(
                    LocalizedStrings.TmService__Topology_AlreadyVoltagedFromBothSides,
                    LocalizedStrings.TmService__Topology_SwitchAnyway));
            }
        }

        return true;
    }
    
    /// <summary>
    /// Sets a status to its opposite caption by a manual entry rather than a control command. A
    /// user setting can skip the confirmation, but the topology check still runs.
    /// </summary>
    public async Task SwitchStatusManually(TmStatus tmStatus, Tob tob = null)
    {
        if (!_infr.CanUser(UserPermissions.ManualCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SwitchStatusManually_Forbidden);
            return;
        }

        // Defaults to the current block state, so a skipped confirmation or a plain confirm keeps
        // the block state as it is.
        bool alsoBlockManually = tmStatus.IsManuallyBlocked;
        if (!_infr.UserSettings.CanSkipSwitchStatusManuallyConfirmation)
        {
            // The message names the point and the caption it will switch to: the on caption when
            // the status is currently off, otherwise the off caption.
            var confirmMessage =
                string.Format(LocalizedStrings.TmService__SwitchStatusManually_Message, tmStatus.Name,
                    tmStatus.IsOff ? tmStatus.CaptionOn : tmStatus.CaptionOff);
            if (_infr.CanUser(UserPermissions.ManuallyBlocking))
            {
                // Users allowed to block manually get a toggle set to the current block state. The
                // toggle's final value replaces alsoBlockManually.
                var result = await _infr.ConfirmWithExtraToggleAsync(
                    new ConfirmDialogModel(confirmMessage,
                        LocalizedStrings.TmService__SwitchStatusManually_IssueCommand,
                        LocalizedStrings.TmService__BlockManually_Message,
                        tmStatus.IsManuallyBlocked));
                if (!result.confirmed) return;
                alsoBlockManually = result.extraValue;
            }
            else
            {
                var result = await _infr.ConfirmAsync(
                    new ConfirmDialogModel(confirmMessage,
                        LocalizedStrings.TmService__SwitchStatusManually_IssueCommand));
                if (!result) return;
            }
        }

        // Uses the same topology rules as Telecontrol, applied after the manual confirmation.
        if (!await ConfirmSwitchIsAllowedByTopology(tmStatus, tob))
            return;

        try
        {
            // A single call sends both the switch and the chosen block state.
            await _api.SwitchStatusManually(tmStatus, alsoBlockManually);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Records a backdated status in three steps: choose a value, pick a date and time, then make
    /// one API call. It uses the same forbidden message as manual switching.
    /// </summary>
    public async Task SetStatusBackdateManually(TmStatus tmStatus)
    {
        if (!_infr.CanUser(UserPermissions.ManualCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SwitchStatusManually_Forbidden);
            return;
        }

        // The options are ordered off caption, then on caption. The selection result is passed to
        // the API unchanged, so this order matters.
        var statusText = new[] { tmStatus.CaptionOff, tmStatus.CaptionOn };
        var (ok0, newStatus) = await _infr.SelectAsync(new SelectDialogModel(
            string.Format(LocalizedStrings.TmService__SetStatusBackdate_Value_Message, tmStatus.Name),
            LocalizedStrings.TmService__SetStatusBackdate_Value_IssueCommand,
            statusText));
        if (!ok0) return;

        // The date-time prompt defaults to the current local time.
        var (ok, time) = await _infr.PromptAsync(new PromptDateTimeDialogModel(
            LocalizedStrings.TmService__SetStatusBackdate_Time_Message,
            LocalizedStrings.TmService__SetStatusBackdate_Time_IssueCommand,
            System.DateTime.Now));
        if (!ok) return;

        try
        {
            // Cancelling either dialog returns before this call, so the API is only reached with
            // both a value and a time.
            await _api.SetStatusBackdateManually(tmStatus, newStatus, time);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Requires ManualAnalogCommands, which is a separate right from the ManualCommands used for
    /// statuses.
    /// </summary>
    public async Task SetAnalogManually(TmAnalog tmAnalog)
    {
        if (!_infr.CanUser(UserPermissions.ManualAnalogCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SetAnalogManually_Forbidden);
            return;
        }

        // Defaults to the current block state; only the toggle branch below can change it.
        bool alsoBlockManually = tmAnalog.IsManuallyBlocked;
        string strValue;
        if (_infr.CanUser(UserPermissions.ManuallyBlocking))
        {
            // The toggle variant of the prompt gets no PromptType argument, while the plain branch
            // asks for Numeric input.
            var result = await _infr.PromptWithExtraToggleAsync(
                new PromptDialogModel(string.Format(LocalizedStrings.TmService__SetAnalogManually_Message, tmAnalog.Name),
                    LocalizedStrings.TmService__SetAnalogManually_IssueCommand,
                    tmAnalog.ValueString,
                    LocalizedStrings.TmService__BlockManually_Message,
                    tmAnalog.IsManuallyBlocked));
            if (!result.confirmed) return;
            strValue = result.value;
            alsoBlockManually = result.extraValue;
        }
        else
        {
            var result = await _infr.PromptAsync(
                new PromptDialogModel(string.Format(LocalizedStrings.TmService__SetAnalogManually_Message, tmAnalog.Name),
                    LocalizedStrings.TmService__SetAnalogManually_IssueCommand,
                    tmAnalog.ValueString,
                    PromptDialogModel.PromptType.Numeric));
            if (!result.confirmed) return;
            strValue = result.value;
        }

        // Both branches parse in the same way as TeleregulateByValue, with the invariant culture
        // and '.' as the decimal separator.
        if (!float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out float floatValue))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SetAnalogManually_InvalidValue);
            return;
        }

        try
        {
            // The parsed value and the block choice are sent together in one call.
            await _api.SetAnalogManually(tmAnalog, floatValue, alsoBlockManually);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Asks for the value first, then the time. A cancel at either step, or a value that does not
    /// parse, stops before the API call.
    /// </summary>
    public async Task SetAnalogBackdateManually(TmAnalog tmAnalog)
    {
        if (!_infr.CanUser(UserPermissions.ManualAnalogCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SetAnalogManually_Forbidden);
            return;
        }

        var (ok0, strValue) = await _infr.PromptAsync(
            new PromptDialogModel(string.Format(LocalizedStrings.TmService__SetAnalogBackdate_Value_Message, tmAnalog.Name),
                LocalizedStrings.TmService__SetAnalogBackdate_Value_IssueCommand,
                tmAnalog.ValueString,
                PromptDialogModel.PromptType.Numeric));
        if (!ok0) return;

        if (!float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out float floatValue))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__SetAnalogManually_InvalidValue);
            return;
        }

        var (ok, time) = await _infr.PromptAsync(new PromptDateTimeDialogModel(
            LocalizedStrings.TmService__SetAnalogBackdate_Time_Message,
            LocalizedStrings.TmService__SetAnalogBackdate_Time_IssueCommand,
            System.DateTime.Now));
        if (!ok) return;

        try
        {
            await _api.SetAnalogBackdateManually(tmAnalog, floatValue, time);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// The command defaults to NotSelected and is passed through to the API unchanged.
    /// </summary>
    public async Task ToggleStatusFlags(TmStatus tmStatus, TmFlags flags,
        TmToggleFlagCommand command = TmToggleFlagCommand.NotSelected)
    {
        if (!_infr.CanUser(UserPermissions.ManualCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__ToggleFlags_Forbidden);
            return;
        }

        // Blocking needs an extra right. If ManuallyBlocked is among the flags and the user lacks
        // ManuallyBlocking, the whole request is refused, including any other flags in it.
        if (flags.HasFlag(TmFlags.ManuallyBlocked) && !_infr.CanUser(UserPermissions.ManuallyBlocking))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__ToggleManuallyBlocked_Forbidden);
            return;
        }

        try
        {
            await _api.ToggleStatusFlags(tmStatus, flags, command);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Same as ToggleStatusFlags, but the first check uses ManualAnalogCommands.
    /// </summary>
    public async Task ToggleAnalogFlags(TmAnalog tmAnalog, TmFlags flags,
        TmToggleFlagCommand command = TmToggleFlagCommand.NotSelected)
    {
        if (!_infr.CanUser(UserPermissions.ManualAnalogCommands))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__ToggleFlags_Forbidden);
            return;
        }

        if (flags.HasFlag(TmFlags.ManuallyBlocked) && !_infr.CanUser(UserPermissions.ManuallyBlocking))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__ToggleManuallyBlocked_Forbidden);
            return;
        }

        try
        {
            await _api.ToggleAnalogFlags(tmAnalog, flags, command);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Acknowledges a single tag after checking the Ack right.
    /// </summary>
    public async Task Ack(TmTag tmTag)
    {
        if (!_infr.CanUser(UserPermissions.Ack))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Ack_Forbidden);
            return;
        }

        try
        {
            await _api.Ack(tmTag);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }

    /// <summary>
    /// Both lists must be non-null, since their Count is read before any request is made.
    /// </summary>
    public async Task Ack(List<TmStatus> tmStatuses, List<TmAnalog> tmAnalogs)
    {
        if (!_infr.CanUser(UserPermissions.Ack))
        {
            _infr.ShowToastError(LocalizedStrings.TmService__Ack_Forbidden);
            return;
        }

        // When there is nothing to acknowledge, an ordinary toast is shown rather than an error,
        // and no request is sent.
        if (tmStatuses.Count == 0 && tmAnalogs.Count == 0)
        {
            _infr.ShowToast(LocalizedStrings.TmService__Ack_None);
            return;
        }

        try
        {
            // Both lists go to the server in one call, so a failure is reported once for the whole
            // batch.
            await _api.Ack(tmStatuses, tmAnalogs);
            _infr.ShowToast(LocalizedStrings.Command_Issued);
        }
        catch (System.Exception ex)
        {
            _infr.ShowToastError(string.Format(LocalizedStrings.Command_Error, ex.Message));
        }
    }
}
