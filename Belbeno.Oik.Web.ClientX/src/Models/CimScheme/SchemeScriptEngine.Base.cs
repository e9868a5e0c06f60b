/*
 * Hosts a Jint JavaScript engine that runs one scene's calculation script. The constructor binds
 * host methods and flag-name constants as script globals, then runs the script once. It records
 * whether that run succeeded and whether the script defined a global "update". Later,
 * InvokeUpdate, NotifyOfSchemeScaleChanged and InvokeScriptFunction call back into the same
 * engine, so globals the script created on its first run persist between calls. Failures at every
 * entry point are reported through the scene's script-message log, not thrown to the caller. The
 * two private flags are switched on only when the script itself calls the matching bound
 * functions.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Jint;
using Jint.Parser;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    public partial class SchemeScriptEngine
    {
        /// <summary>
        /// Backs the toast, alert, confirm and prompt functions offered to the script.
        /// </summary>
        private readonly IInfrastructure _infr;
        private readonly IOikHttpApi _api;
        private readonly Scene _scene;
        /// <summary>
        /// Stays null when the script is blank; every public entry point checks for that before
        /// using it.
        /// </summary>
        private readonly Engine _engine;

        /// <summary>
        /// Gates the telecontrol and teleregulation operations. It starts false and is set only by
        /// the script calling the function bound to AllowTelecontrol. Nothing here resets it, so
        /// once on it stays on for this engine.
        /// </summary>
        private bool _isTelecontrolAllowed = false;
        /// <summary>
        /// Set only through the function bound to InvokeUpdateOnScaleChanged; read by
        /// NotifyOfSchemeScaleChanged.
        /// </summary>
        private bool _shouldInvokeUpdateOnScaleChanged = false;

        /// <summary>
        /// True only after the script's first run completed without throwing; assigned only in the
        /// constructor.
        /// </summary>
        public bool IsInit { get; }
        /// <summary>
        /// True when the executed script left a global named "update"; InvokeUpdate does nothing
        /// otherwise.
        /// </summary>
        public bool IsUpdatable { get; }

        public SchemeScriptEngine(IInfrastructure infr, IOikHttpApi api, Scene scene, string script)
        {
            _infr = infr;
            _api = api;
            _scene = scene;

            // A blank script leaves _engine null and both IsInit and IsUpdatable false. Later
            // calls then do nothing, except InvokeScriptFunction, which reports the function as
            // unknown.
            if (string.IsNullOrWhiteSpace(script))
                return;

            _engine = new Engine();

            // Each host method is cast to an explicit delegate type so Jint knows which types to
            // convert script arguments to. Most point operations come in pairs: one takes an index
            // returned by the init functions, the other a raw channel, RTU and point address. The
            // bindings must precede Execute because the script's top-level code may already call
            // them.
            _engine
                .SetValue(SchemeScriptFn.AllowTelecontrol.ToLowerFirstChar(), (Action)AllowTelecontrol)
                .SetValue(SchemeScriptFn.InvokeUpdateOnScaleChanged.ToLowerFirstChar(), (Action)InvokeUpdateOnScaleChanged)
                .SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), (Action<string>)LogMessage)
                .SetValue(SchemeScriptFn.InitTmStatus.ToLowerFirstChar(), (Func<int, int, int, int>)InitTmStatus)
                .SetValue(SchemeScriptFn.InitTmAnalog.ToLowerFirstChar(), (Func<int, int, int, int>)InitTmAnalog)
                .SetValue(SchemeScriptFn.GetTmStatus.ToLowerFirstChar(), (Func<int, int>)GetTmStatus)
                .SetValue(SchemeScriptFn.IsTmStatusOn.ToLowerFirstChar(), (Func<int, bool>)IsTmStatusOn)
                .SetValue(SchemeScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), (Func<int, TmFlags, bool>)IsTmStatusFlagRaised)
                .SetValue(SchemeScriptFn.GetTmAnalog.ToLowerFirstChar(), (Func<int, float>)GetTmAnalog)
                .SetValue(SchemeScriptFn.GetTmAnalogValueString.ToLowerFirstChar(), (Func<int, string>)GetTmAnalogValueString)
                .SetValue(SchemeScriptFn.IsTmAnalogFlagRaised.ToLowerFirstChar(), (Func<int, TmFlags, bool>)IsTmAnalogFlagRaised)
                .SetValue(SchemeScriptFn.Telecontrol.ToLowerFirstChar(), (Action<int, int>)Telecontrol)
                .SetValue(SchemeScriptFn.TelecontrolByAddr.ToLowerFirstChar(), (Action<int, int, int, int>)Telecontrol)
                .SetValue(SchemeScriptFn.SwitchTmStatus.ToLowerFirstChar(), (Action<int>)SwitchTmStatus)
                .SetValue(SchemeScriptFn.SetTmStatus.ToLowerFirstChar(), (Action<int, int>)SetTmStatus)
                .SetValue(SchemeScriptFn.SetTmStatusByAddr.ToLowerFirstChar(), (Action<int, int, int, int>)SetTmStatus)
                .SetValue(SchemeScriptFn.RaiseTmStatusFlag.ToLowerFirstChar(), (Action<int, TmFlags>)RaiseTmStatusFlag)
                .SetValue(SchemeScriptFn.RaiseTmStatusFlagByAddr.ToLowerFirstChar(), (Action<int, int, int, TmFlags>)RaiseTmStatusFlag)
                .SetValue(SchemeScriptFn.ClearTmStatusFlag.ToLowerFirstChar(), (Action<int, TmFlags>)ClearTmStatusFlag)
                .SetValue(SchemeScriptFn.ClearTmStatusFlagByAddr.ToLowerFirstChar(), (Action<int, int, int, TmFlags>)ClearTmStatusFlag)
                .SetValue(SchemeScriptFn.TeleregulateByStepUp.ToLowerFirstChar(), (Action<int>)TeleregulateByStepUp)
                .SetValue(SchemeScriptFn.TeleregulateByStepUpByAddr.ToLowerFirstChar(), (Action<int, int, int>)TeleregulateByStepUp)
                .SetValue(SchemeScriptFn.TeleregulateByStepDown.ToLowerFirstChar(), (Action<int>)TeleregulateByStepDown)
                .SetValue(SchemeScriptFn.TeleregulateByStepDownByAddr.ToLowerFirstChar(), (Action<int, int, int>)TeleregulateByStepDown)
                .SetValue(SchemeScriptFn.TeleregulateByCode.ToLowerFirstChar(), (Action<int, int>)TeleregulateByCode)
                .SetValue(SchemeScriptFn.TeleregulateByCodeByAddr.ToLowerFirstChar(), (Action<int, int, int, int>)TeleregulateByCode)
                .SetValue(SchemeScriptFn.TeleregulateByValue.ToLowerFirstChar(), (Action<int, float>)TeleregulateByValue)
                .SetValue(SchemeScriptFn.TeleregulateByValueByAddr.ToLowerFirstChar(), (Action<int, int, int, float>)TeleregulateByValue)
                .SetValue(SchemeScriptFn.SetTmAnalog.ToLowerFirstChar(), (Action<int, float>)SetTmAnalog)
                .SetValue(SchemeScriptFn.SetTmAnalogByAddr.ToLowerFirstChar(), (Action<int, int, int, float>)SetTmAnalog)
                .SetValue(SchemeScriptFn.RaiseTmAnalogFlag.ToLowerFirstChar(), (Action<int, TmFlags>)RaiseTmAnalogFlag)
                .SetValue(SchemeScriptFn.RaiseTmAnalogFlagByAddr.ToLowerFirstChar(), (Action<int, int, int, TmFlags>)RaiseTmAnalogFlag)
                .SetValue(SchemeScriptFn.ClearTmAnalogFlag.ToLowerFirstChar(), (Action<int, TmFlags>)ClearTmAnalogFlag)
                .SetValue(SchemeScriptFn.ClearTmAnalogFlagByAddr.ToLowerFirstChar(), (Action<int, int, int, TmFlags>)ClearTmAnalogFlag)
                .SetValue(SchemeScriptFn.ShowToast.ToLowerFirstChar(), (Action<string>)ShowToast)
                .SetValue(SchemeScriptFn.ShowToastError.ToLowerFirstChar(), (Action<string>)ShowToastError)
                .SetValue(SchemeScriptFn.Alert.ToLowerFirstChar(), (Action<string>)Alert)
                .SetValue(SchemeScriptFn.Confirm.ToLowerFirstChar(), (Func<string, bool>)Confirm)
                .SetValue(SchemeScriptFn.Prompt.ToLowerFirstChar(), (Func<string, string, string>)Prompt)
                .SetValue(SchemeScriptFn.GetCurrentScale.ToLowerFirstChar(), (Func<float>)GetSceneCurrentScale)
                .SetValue(SchemeScriptFn.SetProperty.ToLowerFirstChar(), (Action<Guid, string, string>)SetElementProperty)
                .SetValue(SchemeScriptFn.GetProperty.ToLowerFirstChar(), (Func<Guid, string, object>)GetElementProperty);

            // Exposes each known flag as a global numeric constant, so scripts can pass names
            // instead of raw values; the int is widened to double, JavaScript's number type.
            foreach (var tmFlag in SchemeScriptTmFlags.KnownFlags)
                _engine.SetValue(tmFlag.Name, (double)(int)tmFlag.TmFlag);

            try
            {
                // Runs the script's top-level code once. Any exception skips the lines below and
                // leaves IsInit false, whether it is a syntax error or one thrown by a bound host
                // method during that run.
                _engine.Execute(script, new ParserOptions { Tolerant = true });
                IsInit = true;
                LogMessage(L.Scheme__CalcScript_InitSuccess);

                // Checked only after execution, because "update" exists only once the top-level
                // code has declared it.
                IsUpdatable = _engine.Global.HasProperty("update");
                LogMessage(IsUpdatable
                    ? L.Scheme__CalcScript_UpdateFunctionFound
                    : L.Scheme__CalcScript_UpdateFunctionNotFound);
            }
            catch (Exception ex)
            {
                // Logged instead of rethrown, so a broken script leaves the scene without
                // scripting rather than aborting construction.
                LogMessage(string.Format(L.Scheme__CalcScript_InitError, ex.Message));
            }
        }

        public void InvokeUpdate()
        {
            if (_engine == null || !IsInit || !IsUpdatable)
                return;

            // Exceptions raised inside the script are logged here instead of reaching the caller.
            // These include those host methods throw for unregistered indexes or for telecontrol
            // that was not allowed.
            try { _engine.Invoke("update"); }
            catch (Exception ex) { LogMessage(string.Format(L.Scheme__CalcScript_UpdateFunctionError, ex.Message)); }
        }

        public void NotifyOfSchemeScaleChanged()
        {
            // Does nothing until the script has opted in through the function bound to
            // InvokeUpdateOnScaleChanged.
            if (_shouldInvokeUpdateOnScaleChanged)
                InvokeUpdate();
        }

        public void InvokeScriptFunction(string functionInfo)
        {
            // functionInfo carries both the function name and its arguments in one string;
            // CalcScriptUtil separates them.
            var (fnName, fnArgs) = CalcScriptUtil.SplitFunctionArguments(functionInfo);

            // The null check must come first: short-circuit evaluation keeps HasProperty from
            // running on an engine that was never created. The message is both logged and shown as
            // an error toast, so the user sees it too.
            if (_engine == null || !IsInit || !_engine.Global.HasProperty(fnName))
            {
                LogMessage(string.Format(L.Scheme__CalcScript_FunctionUnknown, fnName));
                ShowToastError(string.Format(L.Scheme__CalcScript_FunctionUnknown, fnName));
                return;
            }

            try
            {
                // Unlike InvokeUpdate, a failure here is also shown to the user as an error toast,
                // since this call is made on request rather than by a routine update.
                _engine.Invoke(fnName, fnArgs.ToArray());
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(L.Scheme__CalcScript_FunctionError, ex.Message));
                ShowToastError(string.Format(L.Scheme__CalcScript_FunctionError, ex.Message));
            }
        }

        private void LogMessage(string message)
        {
            // All diagnostics go through the scene, including messages from the engine itself and
            // the script's own calls to the function bound to LogDebug.
            _scene.InvokeScriptMessageLogged(message);
        }

        private void AllowTelecontrol()
        {
            // There is no counterpart that revokes permission.
            _isTelecontrolAllowed = true;
            LogMessage(L.Scheme__CalcScript_TelecontrolAllowed);
        }

        private void InvokeUpdateOnScaleChanged()
        {
            _shouldInvokeUpdateOnScaleChanged = true;
            LogMessage(L.Scheme__CalcScript_ShouldInvokeUpdateOnScaleChanged);
        }

        private float GetSceneCurrentScale()
        {
            return _scene.SchemeCurrentScale;
        }

        private void SetElementProperty(Guid id, string propertyName, string value)
        {
            // An unknown id is logged and ignored, so the script carries on.
            if (!_scene.IndexedElements.TryGetValue(id, out var element))
            {
                LogMessage(string.Format(L.Scheme__CalcScript_PropertySetError,
                    propertyName, value, id, L.Scheme__CalcScript_ElementNotFound));
                return;
            }

            try
            {
                // The scene is notified only when the element reports that it accepted the
                // property; a false result produces no log entry.
                if (element.TrySetProperty(propertyName, value))
                {
                    _scene.InvokeScriptPropertyChanged(element, propertyName, value);
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(L.Scheme__CalcScript_PropertySetError,
                    propertyName, value, id, ex.Message));
            }
        }

        private object GetElementProperty(Guid id, string propertyName)
        {
            // A missing element and a failing read both return null, which the script receives as
            // null; only the log tells the two cases apart.
            if (!_scene.IndexedElements.TryGetValue(id, out var element))
            {
                LogMessage(string.Format(L.Scheme__CalcScript_PropertyGetError,
                    propertyName, id, L.Scheme__CalcScript_ElementNotFound));
                return null;
            }

            try
            {
                return element.GetProperty(propertyName);
            }
            catch (Exception ex)
            {
                LogMessage(string.Format(L.Scheme__CalcScript_PropertyGetError,
                    propertyName, id, ex.Message));
                return null;
            }
        }
    }
}
