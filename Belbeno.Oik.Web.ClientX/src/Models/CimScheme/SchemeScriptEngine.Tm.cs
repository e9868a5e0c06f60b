/*
 * Implements the telemetry operations bound into the script. Status and analog points are
 * registered with the scene by the init functions, which return an index encoded from channel, RTU
 * and point. Index-based getters and commands look the point up in the scene's dictionaries and
 * throw when it is missing; the exception passes through the script to the engine's logging catch
 * blocks. Each command has three overloads: by index, by address (which builds an unregistered
 * point object), and a core one that calls the HTTP API, logs and shows a toast. Only telecontrol
 * and teleregulation require prior permission; the infrastructure wrappers at the end pass UI
 * requests straight through.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    public partial class SchemeScriptEngine
    {
        // --- GET TM STATUS ---

        private int InitTmStatus(int ch, int rtu, int point)
        {
            // TmAddr.EncodeTma maps the address to an index, so initialising the same address
            // again returns the same index.
            var idx = TmAddr.EncodeTma(ch, rtu, point);

            // Keeps the object first registered for an address, so any state it already holds is
            // not replaced by a fresh one.
            if (!_scene.IndexedTmStatuses.ContainsKey(idx))
                _scene.IndexedTmStatuses.Add(idx, new TmStatus(ch, rtu, point));

            // The script is expected to keep this value and pass it to the getters and index-based
            // commands.
            return idx;
        }

        private int GetTmStatus(int idx)
        {
            // Throwing, rather than returning a default, aborts the script call; the engine code
            // that invoked the script catches and logs it.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            return tmStatus.Status;
        }

        private bool IsTmStatusOn(int idx)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            return tmStatus.IsOn;
        }

        private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            // The flag usually comes from one of the numeric flag constants registered in the
            // constructor.
            return tmStatus.HasFlag(flag);
        }

        // --- GET TM ANALOG ---

        private int InitTmAnalog(int ch, int rtu, int point)
        {
            // Same scheme as InitTmStatus, but analogs live in a separate dictionary: an index
            // initialised only as a status is not found by the analog functions.
            var idx = TmAddr.EncodeTma(ch, rtu, point);

            if (!_scene.IndexedTmAnalogs.ContainsKey(idx))
                _scene.IndexedTmAnalogs.Add(idx, new TmAnalog(ch, rtu, point));

            return idx;
        }

        private float GetTmAnalog(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            return tmAnalog.Value;
        }

        private string GetTmAnalogValueString(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            // Returns the point's text form for display, whereas GetTmAnalog returns the raw
            // float.
            return tmAnalog.ValueString;
        }

        private bool IsTmAnalogFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            return tmAnalog.HasFlag(flag);
        }

        // --- CHANGE TM STATUS ---

        private void Telecontrol(int idx, int newStatus)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            Telecontrol(tmStatus, newStatus);
        }

        private void Telecontrol(int ch, int rtu, int point, int newStatus)
        {
            // Builds a throwaway TmStatus that is not added to the scene. The call works for
            // points the script never initialised and leaves the scene's dictionaries unchanged.
            Telecontrol(new TmStatus(ch, rtu, point), newStatus);
        }

        private void Telecontrol(TmStatus tmStatus, int newStatus)
        {
            // Checked before the API call, so nothing is sent unless the script called the
            // AllowTelecontrol binding earlier.
            if (!_isTelecontrolAllowed)
                throw new Exception(L.Scheme__CalcScript_TelecontrolNotAllowed);

            // Any positive status maps to On and anything else to Off: 1 or 5 sends On, while 0 or
            // -1 sends Off.
            _api.Telecontrol(tmStatus, newStatus > 0 ? TmControlCommand.On : TmControlCommand.Off, false);
            LogMessage(string.Format(L.Scheme__CalcScript_TelecontrolLogMessage, newStatus, tmStatus.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void SwitchTmStatus(int idx)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            // Toggles from the currently known state: a point that reads as on is set to 0,
            // otherwise to 1. The toggle goes through SetTmStatus, not Telecontrol, so the
            // permission flag is not checked.
            SetTmStatus(tmStatus, !tmStatus.IsOn ? 1 : 0);
        }

        private void SetTmStatus(int idx, int newStatus)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            SetTmStatus(tmStatus, newStatus);
        }

        private void SetTmStatus(int ch, int rtu, int point, int newStatus)
        {
            SetTmStatus(new TmStatus(ch, rtu, point), newStatus);
        }

        private void SetTmStatus(TmStatus tmStatus, int newStatus)
        {
            // Unlike Telecontrol, setting a status is not gated by the permission flag, and
            // newStatus is passed to the API as given.
            _api.SetStatus(tmStatus, newStatus);
            LogMessage(string.Format(L.Scheme__CalcScript_SetStatusLogMessage, newStatus, tmStatus.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void RaiseTmStatusFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            RaiseTmStatusFlag(tmStatus, flags);
        }

        private void RaiseTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            RaiseTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }

        private void RaiseTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            // Raising and clearing use the same API call and differ only in the command argument.
            _api.ToggleStatusFlags(tmStatus, flags, TmToggleFlagCommand.Raise);
            LogMessage(string.Format(L.Scheme__CalcScript_RaiseFlagLogMessage, flags, tmStatus.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void ClearTmStatusFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmStatusNotFound, idx));

            ClearTmStatusFlag(tmStatus, flags);
        }

        private void ClearTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }

        private void ClearTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            _api.ToggleStatusFlags(tmStatus, flags, TmToggleFlagCommand.Clear);
            LogMessage(string.Format(L.Scheme__CalcScript_ClearFlagLogMessage, flags, tmStatus.TmAddr));
            ShowToast(L.Command_Issued);
        }

        // --- CHANGE TM ANALOG ---

        private void TeleregulateByStepUp(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            TeleregulateByStepUp(tmAnalog);
        }

        private void TeleregulateByStepUp(int ch, int rtu, int point)
        {
            // The address overloads of every analog command likewise build an unregistered
            // TmAnalog.
            TeleregulateByStepUp(new TmAnalog(ch, rtu, point));
        }

        private void TeleregulateByStepUp(TmAnalog tmAnalog)
        {
            // The same permission gate applies to step-up, step-down, by-code and by-value
            // teleregulation.
            if (!_isTelecontrolAllowed)
                throw new Exception(L.Scheme__CalcScript_TelecontrolNotAllowed);

            _api.TeleregulateByStepUp(tmAnalog, false);
            LogMessage(string.Format(L.Scheme__CalcScript_TeleregulateByStepUpLogMessage, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void TeleregulateByStepDown(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            TeleregulateByStepDown(tmAnalog);
        }

        private void TeleregulateByStepDown(int ch, int rtu, int point)
        {
            TeleregulateByStepDown(new TmAnalog(ch, rtu, point));
        }

        private void TeleregulateByStepDown(TmAnalog tmAnalog)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(L.Scheme__CalcScript_TelecontrolNotAllowed);

            _api.TeleregulateByStepDown(tmAnalog, false);
            LogMessage(string.Format(L.Scheme__CalcScript_TeleregulateByStepDownLogMessage, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void TeleregulateByCode(int idx, int code)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            TeleregulateByCode(tmAnalog, code);
        }

        private void TeleregulateByCode(int ch, int rtu, int point, int code)
        {
            TeleregulateByCode(new TmAnalog(ch, rtu, point), code);
        }

        private void TeleregulateByCode(TmAnalog tmAnalog, int code)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(L.Scheme__CalcScript_TelecontrolNotAllowed);

            // The code goes to the API unchanged; any range checking is left to the API.
            _api.TeleregulateByCode(tmAnalog, code, false);
            LogMessage(string.Format(L.Scheme__CalcScript_TeleregulateByCodeLogMessage, code, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void TeleregulateByValue(int idx, float value)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            TeleregulateByValue(tmAnalog, value);
        }

        private void TeleregulateByValue(int ch, int rtu, int point, float value)
        {
            TeleregulateByValue(new TmAnalog(ch, rtu, point), value);
        }

        private void TeleregulateByValue(TmAnalog tmAnalog, float value)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(L.Scheme__CalcScript_TelecontrolNotAllowed);

            // The float arrives from a script number, so fractional values such as 12.5 pass
            // through as they are.
            _api.TeleregulateByValue(tmAnalog, value, false);
            LogMessage(string.Format(L.Scheme__CalcScript_TeleregulateByValueLogMessage, value, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void SetTmAnalog(int idx, float newValue)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            SetTmAnalog(tmAnalog, newValue);
        }

        private void SetTmAnalog(int ch, int rtu, int point, float newValue)
        {
            SetTmAnalog(new TmAnalog(ch, rtu, point), newValue);
        }

        private void SetTmAnalog(TmAnalog tmAnalog, float newValue)
        {
            // As with SetTmStatus, no permission check applies to setting an analog value.
            _api.SetAnalog(tmAnalog, newValue);
            LogMessage(string.Format(L.Scheme__CalcScript_SetAnalogLogMessage, newValue, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void RaiseTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            RaiseTmAnalogFlag(tmAnalog, flags);
        }

        private void RaiseTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            RaiseTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }

        private void RaiseTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            _api.ToggleAnalogFlags(tmAnalog, flags, TmToggleFlagCommand.Raise);
            LogMessage(string.Format(L.Scheme__CalcScript_RaiseFlagLogMessage, flags, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        private void ClearTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception(string.Format(L.Scheme__CalcScript_TmAnalogNotFound, idx));

            ClearTmAnalogFlag(tmAnalog, flags);
        }

        private void ClearTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }

        private void ClearTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            // Every command, whether it raises or clears, confirms with the same generic toast,
            // and the log line records which operation it was.
            _api.ToggleAnalogFlags(tmAnalog, flags, TmToggleFlagCommand.Clear);
            LogMessage(string.Format(L.Scheme__CalcScript_ClearFlagLogMessage, flags, tmAnalog.TmAddr));
            ShowToast(L.Command_Issued);
        }

        // --- INFRASTRUCTURE ---

        private void ShowToast(string content)
        {
            // These wrappers give the script access to UI feedback; each one forwards its
            // arguments without change.
            _infr.ShowToast(content);
        }

        private void ShowToastError(string content)
        {
            _infr.ShowToastError(content);
        }

        private void Alert(string content)
        {
            _infr.Alert(content);
        }

        private bool Confirm(string content)
        {
            // The user's answer is returned to the script, so script code can branch on it.
            return _infr.Confirm(content);
        }

        private string Prompt(string content, string defaultValue = "")
        {
            // Forwards the script's message and default answer; the returned string goes back to
            // the script.
            return _infr.Prompt(content, defaultValue);
        }
    }
}
