/*
 * Runs a scheme's JavaScript through a Jint engine and gives it a library of host functions. These
 * functions read and change telemetry signals, measurements and scene elements, and use a
 * per-document text file and the UI dialogs. The constructor registers the host functions and flag
 * constants, runs the script once, and records whether global update and tick members exist. The
 * hosting code then drives the script through InvokeUpdate, InvokeTick,
 * NotifyOfSchemeScaleChanged, InvokeScriptFunction and IsScriptFunctionEnabled. Two switches,
 * telecontrol permission and update on scale change, start false and only the script can turn them
 * on. Outcomes are reported through LogMessage, which raises the scene's script log event.
 */
using System;
using System.IO;
using System.Linq;
using Jint;
using Jint.Native.Object;
using Jint.Parser;
using Serilog;
using SkiaSharp;

using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
    /// <summary>
    /// Класс, содержащий текст скрипта дорасчета для данной схемы и реализующий необходимую библиотеку функций.
    /// </summary>
    public class SchemeScriptEngine
    {
        /// <summary>
        /// Infrastructure that supplies the user directory, the data API, the toast service and the
        /// modal window service used by the host functions.
        /// </summary>
        private readonly IInfrastructure _infr;
        /// <summary>
        /// Scene whose indexed elements, signals and measurements the script reads and fills, and
        /// whose events receive log lines and property changes.
        /// </summary>
        private readonly Scene _scene;
        /// <summary>
        /// Identifies the scheme document; it is used only to name the script's storage file.
        /// </summary>
        private readonly Guid _docId;
        /// <summary>
        /// Stays null when the script text is empty or whitespace, so each public entry point
        /// checks it before use.
        /// </summary>
        private readonly Engine _engine;
        /// <summary>
        /// Set to true only when the script calls the AllowTelecontrol host function, and no path
        /// sets it back to false. Telecontrol and teleregulation commands check it and throw while
        /// it is false.
        /// </summary>
        private bool _isTelecontrolAllowed = false;
        /// <summary>
        /// Set only by the InvokeUpdateOnScaleChanged host function; NotifyOfSchemeScaleChanged
        /// does nothing until then.
        /// </summary>
        private bool _shouldInvokeUpdateOnScaleChanged = false;
        /// <summary>
        /// One file per document under the user directory, named after the GUID with a .txt
        /// extension, for example &lt;UserDirPath&gt;/&lt;docId&gt;.txt. WriteToFile, ReadFromFile
        /// and DeleteFile all share it, so data persists between runs of the same scheme.
        /// </summary>
        private string ScriptFileName => Path.Combine(_infr.UserDirPath, Path.ChangeExtension(_docId.ToString(), ".txt"));
        /// <summary>
        /// True only when the script text ran without throwing; it stays false for an empty script
        /// or a load error.
        /// </summary>
        public bool IsInit { get; }
        /// <summary>
        /// Get-only, so it is fixed at construction: true when the script's global object has an
        /// update property after execution.
        /// </summary>
        public bool IsUpdatable { get; }
        /// <summary>
        /// Works like IsUpdatable, but for a global tick property.
        /// </summary>
        public bool IsTickEnabled { get; }

        /// <summary>
        /// Builds the engine from the script text and runs it once. Load failures are logged rather
        /// than thrown, so construction does not fail on a bad script.
        /// </summary>
        public SchemeScriptEngine(IInfrastructure infr, Scene scene, Guid docId, string script)
        {
            _infr = infr;
            _scene = scene;
            _docId = docId;

            // An empty or whitespace script leaves the engine null and all three flags false, so
            // each later call becomes a no-op or returns its default.
            if (string.IsNullOrWhiteSpace(script))
                return;

            // Each host function is bound under the name derived from its SchemeScriptFn member
            // through ToLowerFirstChar. Each known flag is then added as a global numeric
            // constant, cast to double (the script's number type), so scripts can pass flags to
            // the flag functions. Both steps happen before Execute, so top-level script code can
            // already call them.
            _engine = new Engine();
            // One C# method group can serve two script names through different delegate types. For
            // example, telecontrol binds the (idx, status) overload and telecontrolByAddr binds
            // the (ch, rtu, point, status) overload. The ByAddr variants need no prior init call
            // because they build a fresh address object.
            _engine
                .SetValue(SchemeScriptFn.AllowTelecontrol.ToLowerFirstChar(), new Action(AllowTelecontrol))
                .SetValue(SchemeScriptFn.InvokeUpdateOnScaleChanged.ToLowerFirstChar(), new Action(InvokeUpdateOnScaleChanged))
                .SetValue(SchemeScriptFn.OverrideUpdateInterval.ToLowerFirstChar(), new Action<int>(OverrideUpdateInterval))
                .SetValue(SchemeScriptFn.OverrideTickInterval.ToLowerFirstChar(), new Action<int>(OverrideTickInterval))
                .SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), new Action<string>(LogMessage))
                .SetValue(SchemeScriptFn.WriteToFile.ToLowerFirstChar(), new Action<string>(WriteToFile))
                .SetValue(SchemeScriptFn.ReadFromFile.ToLowerFirstChar(), new Func<string?>(ReadFromFile))
                .SetValue(SchemeScriptFn.DeleteFile.ToLowerFirstChar(), new Action(DeleteFile))
                .SetValue(SchemeScriptFn.GetCurrentPageId.ToLowerFirstChar(), new Func<int>(GetCurrentPageId))
                .SetValue(SchemeScriptFn.DoesElementExist.ToLowerFirstChar(), new Func<int, bool>(DoesElementExist))
                .SetValue(SchemeScriptFn.InitTmStatus.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmStatus))
                .SetValue(SchemeScriptFn.InitTmAnalog.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmAnalog))
                .SetValue(SchemeScriptFn.GetTmStatus.ToLowerFirstChar(), new Func<int, int>(GetTmStatus))
                .SetValue(SchemeScriptFn.IsTmStatusOn.ToLowerFirstChar(), new Func<int, bool>(IsTmStatusOn))
                .SetValue(SchemeScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), new Func<int, TmFlags, bool>(IsTmStatusFlagRaised))
                .SetValue(SchemeScriptFn.GetTmAnalog.ToLowerFirstChar(), new Func<int, float>(GetTmAnalog))
                .SetValue(SchemeScriptFn.GetTmAnalogValueString.ToLowerFirstChar(), new Func<int, string>(GetTmAnalogValueString))
                .SetValue(SchemeScriptFn.IsTmAnalogFlagRaised.ToLowerFirstChar(), new Func<int, TmFlags, bool>(IsTmAnalogFlagRaised))
                .SetValue(SchemeScriptFn.Telecontrol.ToLowerFirstChar(), new Action<int, int>(Telecontrol))
                .SetValue(SchemeScriptFn.TelecontrolByAddr.ToLowerFirstChar(), new Action<int, int, int, int>(Telecontrol))
                .SetValue(SchemeScriptFn.SwitchTmStatus.ToLowerFirstChar(), new Action<int>(SwitchTmStatus))
                .SetValue(SchemeScriptFn.SetTmStatus.ToLowerFirstChar(), new Action<int, int>(SetTmStatus))
                .SetValue(SchemeScriptFn.SetTmStatusByAddr.ToLowerFirstChar(), new Action<int, int, int, int>(SetTmStatus))
                .SetValue(SchemeScriptFn.RaiseTmStatusFlag.ToLowerFirstChar(), new Action<int, TmFlags>(RaiseTmStatusFlag))
                .SetValue(SchemeScriptFn.RaiseTmStatusFlagByAddr.ToLowerFirstChar(), new Action<int, int, int, TmFlags>(RaiseTmStatusFlag))
                .SetValue(SchemeScriptFn.ClearTmStatusFlag.ToLowerFirstChar(), new Action<int, TmFlags>(ClearTmStatusFlag))
                .SetValue(SchemeScriptFn.ClearTmStatusFlagByAddr.ToLowerFirstChar(), new Action<int, int, int, TmFlags>(ClearTmStatusFlag))
                .SetValue(SchemeScriptFn.TeleregulateByStepUp.ToLowerFirstChar(), new Action<int>(TeleregulateByStepUp))
                .SetValue(SchemeScriptFn.TeleregulateByStepUpByAddr.ToLowerFirstChar(), new Action<int, int, int>(TeleregulateByStepUp))
                .SetValue(SchemeScriptFn.TeleregulateByStepDown.ToLowerFirstChar(), new Action<int>(TeleregulateByStepDown))
                .SetValue(SchemeScriptFn.TeleregulateByStepDownByAddr.ToLowerFirstChar(), new Action<int, int, int>(TeleregulateByStepDown))
                .SetValue(SchemeScriptFn.TeleregulateByCode.ToLowerFirstChar(), new Action<int, int>(TeleregulateByCode))
                .SetValue(SchemeScriptFn.TeleregulateByCodeByAddr.ToLowerFirstChar(), new Action<int, int, int, int>(TeleregulateByCode))
                .SetValue(SchemeScriptFn.TeleregulateByValue.ToLowerFirstChar(), new Action<int, float>(TeleregulateByValue))
                .SetValue(SchemeScriptFn.TeleregulateByValueByAddr.ToLowerFirstChar(), new Action<int, int, int, float>(TeleregulateByValue))
                .SetValue(SchemeScriptFn.SetTmAnalog.ToLowerFirstChar(), new Action<int, float>(SetTmAnalog))
                .SetValue(SchemeScriptFn.SetTmAnalogByAddr.ToLowerFirstChar(), new Action<int, int, int, float>(SetTmAnalog))
                .SetValue(SchemeScriptFn.RaiseTmAnalogFlag.ToLowerFirstChar(), new Action<int, TmFlags>(RaiseTmAnalogFlag))
                .SetValue(SchemeScriptFn.RaiseTmAnalogFlagByAddr.ToLowerFirstChar(), new Action<int, int, int, TmFlags>(RaiseTmAnalogFlag))
                .SetValue(SchemeScriptFn.ClearTmAnalogFlag.ToLowerFirstChar(), new Action<int, TmFlags>(ClearTmAnalogFlag))
                .SetValue(SchemeScriptFn.ClearTmAnalogFlagByAddr.ToLowerFirstChar(), new Action<int, int, int, TmFlags>(ClearTmAnalogFlag))
                .SetValue(SchemeScriptFn.ShowToast.ToLowerFirstChar(), new Action<string>(ShowToast))
                .SetValue(SchemeScriptFn.ShowToastError.ToLowerFirstChar(), new Action<string>(ShowToastError))
                .SetValue(SchemeScriptFn.Alert.ToLowerFirstChar(), new Action<string, string?>(Alert))
                .SetValue(SchemeScriptFn.Confirm.ToLowerFirstChar(), new Func<string, string?, bool>(Confirm))
                .SetValue(SchemeScriptFn.Prompt.ToLowerFirstChar(), new Func<string, string?, string?, string?>(Prompt))
                .SetValue(SchemeScriptFn.GetCurrentScale.ToLowerFirstChar(), new Func<float>(GetSceneCurrentScale))
                .SetValue(SchemeScriptFn.SetElementProperty.ToLowerFirstChar(), new Action<int, string, string>(SetElementProperty))
                .SetValue(SchemeScriptFn.GetElementProperty.ToLowerFirstChar(), new Func<int, string, object?>(GetElementProperty));

            // Константы
            foreach (var flagInfo in SchemeScriptTmFlags.KnownFlags)
                _engine.SetValue(flagInfo.Name, (double)flagInfo.TmFlag);

            // Выполнение скрипта
            try
            {
                // Runs the top-level code, so configuration calls made there, such as
                // allowTelecontrol or initTmStatus, take effect before the first update. If it
                // throws, IsInit, IsUpdatable and IsTickEnabled all stay false.
                _engine.Execute(script, new ParserOptions { Tolerant = true });
                IsInit = true;
                LogMessage("Скрипт дорасчета успешно загружен");

                // Поиск функций
                IsUpdatable = _engine.Global.HasProperty("update");
                // Detection only checks that a global named update exists, not that it is
                // callable. A non-function value would fail later inside InvokeUpdate and be
                // logged there.
                if (IsUpdatable)
                    LogMessage("Найдена функция обновления данных update");
                else
                    LogMessage("Функция обновления данных update не найдена");

                // No log line is written when tick is absent, unlike the update case.
                IsTickEnabled = _engine.Global.HasProperty("tick");
                if (IsTickEnabled)
                    LogMessage("Найдена функция циклического обновления tick");
            }
            catch (Exception ex)
            {
                // Load errors, syntax errors included, end up here. The engine object remains, but
                // IsInit being false blocks every later invocation.
                LogMessage($"Ошибка загрузки скрипта дорасчета: {ex.Message}");
            }
        }

        /// <summary>
        /// Метод для вызова из кода для выполнения запуска функции обработки данных дорасчета.
        /// </summary>
        public void InvokeUpdate()
        {
            // Skipped silently for an empty script, a failed load or a script without update.
            if (_engine == null || !IsInit || !IsUpdatable)
                return;

            try
            {
                // Catches and logs exceptions from script code and from the host functions it
                // calls, for example GetTmStatus on an index that was never registered. A failing
                // update therefore does not stop later ones.
                _engine.Invoke("update");
            }
            catch (Exception ex)
            {
                LogMessage($"Ошибка выполнения обновления данных update: {ex.Message}");
            }
        }

        /// <summary>
        /// Метод для вызова из кода для выполнения запуска функции циклического обновления дорасчета.
        /// </summary>
        public void InvokeTick()
        {
            // Same guard as InvokeUpdate, but keyed on IsTickEnabled.
            if (_engine == null || !IsInit || !IsTickEnabled)
                return;

            try
            {
                _engine.Invoke("tick");
            }
            catch (Exception ex)
            {
                LogMessage($"Ошибка выполнения циклического обновления tick: {ex.Message}");
            }
        }

        /// <summary>
        /// Reruns update on a scale change only after the script opted in through
        /// invokeUpdateOnScaleChanged. The guards inside InvokeUpdate still apply.
        /// </summary>
        public void NotifyOfSchemeScaleChanged()
        {
            if (_shouldInvokeUpdateOnScaleChanged)
                InvokeUpdate();
        }

        /// <summary>
        /// Calls a script function named by text that carries a name and arguments. Unlike update
        /// and tick, failures here are shown to the user as error toasts as well as logged.
        /// </summary>
        public void InvokeScriptFunction(string functionInfo)
        {
            // Parsing runs before the engine check, so it happens even when no script is loaded.
            var (functionName, arguments) = functionInfo.SplitFunctionArguments();

            // A missing engine, a failed load and a missing function all produce the same
            // "function not found" message and toast.
            if (_engine == null || !IsInit || !_engine.Global.HasProperty(functionName))
            {
                LogMessage($"Скрипт дорасчета не содержит функцию: {functionName}");
                ShowToastError($"Скрипт дорасчета не содержит функцию: {functionName}");
                return;
            }

            try
            {
                // The arguments from SplitFunctionArguments are passed positionally to the script
                // function.
                _engine.Invoke(functionName, arguments.ToArray());
            }
            catch (Exception ex)
            {
                LogMessage($"Ошибка выполнения функции: {ex.Message}");
                ShowToastError($"Ошибка выполнения функции: {ex.Message}");
            }
        }

        /// <summary>
        /// Decides whether an action bound to a script function is available. Every path except a
        /// boolean result from the check function returns true, so availability is the default.
        /// </summary>
        public bool IsScriptFunctionEnabled(string functionInfo)
        {
            // Null means the text carries no availability check, which leaves the action enabled.
            var isEnabledFunctionInfo = functionInfo.ToEnabledFunctionInfo();
            if (isEnabledFunctionInfo == null || _engine == null || !IsInit)
                return true;

            // Resolved the same way as in InvokeScriptFunction; a check function missing from the
            // script also keeps the action enabled.
            var (functionName, arguments) = isEnabledFunctionInfo.SplitFunctionArguments();
            if (!_engine.Global.HasProperty(functionName))
                return true;

            try
            {
                var result = _engine.Invoke(functionName, arguments.ToArray());
                // A check function that returns nothing, or null, counts as enabled.
                if (result.IsUndefined() || result.IsNull())
                    return true;

                // Only a real boolean decides. Returning false disables the action, while
                // returning 0 or "false" is logged as a contract violation and treated as enabled.
                if (!result.IsBoolean())
                {
                    LogMessage($"Функция проверки доступности '{functionName}' должна возвращать true или false");
                    return true;
                }

                return result.AsBoolean();
            }
            catch (Exception ex)
            {
                // Errors here are only logged, with no toast, and they leave the action enabled.
                LogMessage($"Ошибка выполнения функции проверки доступности '{functionName}': {ex.Message}");
                return true;
            }
        }

        #region Service methods

        /// <summary>
        /// Forwards the script's interval in milliseconds to the scene; this method does not
        /// validate the value.
        /// </summary>
        private void OverrideUpdateInterval(int interval)
        {
            _scene.OverrideUpdateInterval(interval);
            LogMessage($"Установлен интервал обновления данных: {interval}мс");
        }

        /// <summary>
        /// Forwards the tick interval in milliseconds to the scene, the same way as the update
        /// interval.
        /// </summary>
        private void OverrideTickInterval(int interval)
        {
            _scene.OverrideTickInterval(interval);
            LogMessage($"Установлен интервал циклического обновления tick: {interval}мс");
        }

        /// <summary>
        /// Every diagnostic from this class and every logDebug call from the script goes through
        /// this scene event. The event is raised with the scene's background-thread raise helper.
        /// </summary>
        private void LogMessage(string message)
        {
            _scene.ScriptMessageLogged.RaiseOnBackgroundThread(message);
        }

        private void WriteToFile(string message)
        {
            // Replaces the whole file content on each call; there is no append.
            File.WriteAllText(ScriptFileName, message);
        }

        private string? ReadFromFile()
        {
            var filePath = ScriptFileName;
            // A missing file reads as an empty string, so the script cannot tell a missing file
            // from an empty one.
            if (!File.Exists(filePath))
                return string.Empty;
            return File.ReadAllText(filePath);
        }

        private void DeleteFile()
        {
            var filePath = ScriptFileName;
            // Deleting a file that does not exist is a no-op.
            if (!File.Exists(filePath))
                return;
            File.Delete(filePath);
        }

        private void AllowTelecontrol()
        {
            // Calling it more than once is harmless; it only logs again.
            _isTelecontrolAllowed = true;
            LogMessage("Разрешено выполнение команд ТУ");
        }

        private void InvokeUpdateOnScaleChanged()
        {
            _shouldInvokeUpdateOnScaleChanged = true;
            LogMessage("При изменении масштаба схемы будет вызываться обновление");
        }

        private float GetSceneCurrentScale()
        {
            return _scene.SchemeCurrentScale;
        }

        private int GetCurrentPageId()
        {
            // The scene's PageId is exposed one-based: PageId 0 reaches the script as 1.
            return _scene.PageId + 1;
        }

        private bool DoesElementExist(int id)
        {
            return _scene.HasElement(id);
        }

        /// <summary>
        /// Applies a text value to a named property of a scene element. An unknown element ID or a
        /// throwing setter is logged and otherwise ignored, so the script keeps running.
        /// </summary>
        private void SetElementProperty(int id, string propertyName, string value)
        {
            if (!_scene.IndexedElements.TryGetValue(id, out var element))
            {
                // The log line puts the quoted property name first, for example 'Text' <- 'abc'
                // для ID 5, followed by the error text.
                LogMessage($"{'\'' + propertyName + '\'' } <- '{value}' для ID {id} ОШИБКА: Элемент с таким ID не найден");
                return;
            }

            try
            {
                // Only a successful set raises ScriptPropertyChanged with the element and the
                // (name, value) pair. A false return is silent: nothing is logged or raised.
                if (element.TrySetProperty(propertyName, value))
                    _scene.ScriptPropertyChanged.RaiseOnCurrentThread(element, (propertyName, value));
            }
            catch (Exception ex)
            {
                LogMessage($"{'\'' + propertyName + '\'' } <- '{value}' для ID {id} ОШИБКА: {ex.Message}");
            }

        }

        /// <summary>
        /// Returns the element's property value to the script, or null when the element is unknown
        /// or the getter throws. A null result can therefore mean a missing element as well as an
        /// empty value.
        /// </summary>
        private object? GetElementProperty(int id, string propertyName)
        {
            if (!_scene.IndexedElements.TryGetValue(id, out var element))
            {
                LogMessage($"ОШИБКА получения {'\'' + propertyName + '\'' } для ID {id}: Элемент с таким ID не найден");
                return null;
            }

            try
            {
                return element.GetProperty(propertyName);
            }
            catch (Exception ex)
            {
                LogMessage($"ОШИБКА получения {'\'' + propertyName + '\'' } для ID {id}: {ex.Message}");
                return null;
            }
        }
        #endregion

        #region TmStatus

        /// <summary>
        /// Registers a signal by address in the scene index and returns the key that the other
        /// TmStatus functions take. Repeated calls with the same address return the same key and
        /// keep the existing entry, so calling it again on later runs does no harm.
        /// </summary>
        private int InitTmStatus(int ch, int rtu, int point)
        {
            var idx = TmAddr.EncodeTma(ch, rtu, point);
            if (!_scene.IndexedTmStatuses.ContainsKey(idx))
                _scene.IndexedTmStatuses.Add(idx, new TmStatus(ch, rtu, point));
            return idx;
        }

        private int GetTmStatus(int idx)
        {
            // An unregistered index throws into the script. If the script does not catch it, the
            // exception ends the current call and is logged by the public entry point that started
            // it.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            return tmStatus.Status;
        }

        /// <summary>
        /// Uses the same lookup rule as GetTmStatus; the result is the signal's IsOn state.
        /// </summary>
        private bool IsTmStatusOn(int idx)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            return tmStatus.IsOn;
        }

        /// <summary>
        /// Flags arrive as TmFlags, so scripts pass the numeric constants registered by the
        /// constructor.
        /// </summary>
        private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            return tmStatus.HasFlag(flag);
        }
        #endregion

        #region TmAnalog

        /// <summary>
        /// Analog counterpart of InitTmStatus, keyed into IndexedTmAnalogs. Signals and
        /// measurements use separate dictionaries, so the same ch, rtu and point can produce the
        /// same key in both without clashing.
        /// </summary>
        private int InitTmAnalog(int ch, int rtu, int point)
        {
            var idx = TmAddr.EncodeTma(ch, rtu, point);
            if (!_scene.IndexedTmAnalogs.ContainsKey(idx))
                _scene.IndexedTmAnalogs.Add(idx, new TmAnalog(ch, rtu, point));
            return idx;
        }

        /// <summary>
        /// Throws for an unregistered index, like the status getters.
        /// </summary>
        private float GetTmAnalog(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            return tmAnalog.Value;
        }

        /// <summary>
        /// Returns the measurement's own formatted text instead of the raw float.
        /// </summary>
        private string GetTmAnalogValueString(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            return tmAnalog.ValueString;
        }

        private bool IsTmAnalogFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найден запрошенное измерение: {idx}");

            return tmAnalog.HasFlag(flag);
        }
        #endregion

        #region Telecontrol
        /// <summary>
        /// Telecontrol by a registered index. An unknown index throws before the permission check
        /// is reached.
        /// </summary>
        private void Telecontrol(int idx, int newStatus)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            Telecontrol(tmStatus, newStatus);
        }

        /// <summary>
        /// The address form builds a standalone TmStatus that is not added to the scene index.
        /// </summary>
        private void Telecontrol(int ch, int rtu, int point, int newStatus)
        {
            Telecontrol(new TmStatus(ch, rtu, point), newStatus);
        }

        private void Telecontrol(TmStatus tmStatus, int newStatus)
        {
            // Throws unless the script called allowTelecontrol earlier; the command is sent only
            // after this check passes.
            if (!_isTelecontrolAllowed)
                throw new Exception("В дорасчете не разрешено выполнение команд ТУ");

            // On success, the command is logged with the status value and address, and the user
            // sees a toast.
            _infr.OikDataApi.TelecontrolExplicitly(tmStatus, newStatus);
            LogMessage($"Команда ТУ '{newStatus}' для '{tmStatus.TmAddr}'");
            ShowToast("Команда ТУ выдана");
        }
        #endregion

        #region SetTmStatus
        /// <summary>
        /// Toggles based on the cached IsOn state: a signal that is on is set to 0, and one that is
        /// off is set to 1.
        /// </summary>
        private void SwitchTmStatus(int idx)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            SetTmStatus(tmStatus.TmAddr, tmStatus.IsOn ? 0 : 1);
        }

        /// <summary>
        /// Status writes go straight to SetStatus and do not consult the telecontrol permission.
        /// </summary>
        private void SetTmStatus(int idx, int newStatus)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            SetTmStatus(tmStatus.TmAddr, newStatus);
        }

        private void SetTmStatus(int ch, int rtu, int point, int newStatus)
        {
            // Builds the address with TmType.TmStatus; only its Ch, Rtu and Point reach SetStatus.
            SetTmStatus(new TmAddr(TmType.TmStatus, ch, rtu, point), newStatus);
        }

        private void SetTmStatus(TmAddr tmAddr, int newStatus)
        {
            _infr.OikDataApi.SetStatus(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point, newStatus);
            LogMessage($"Команда установки состояния '{newStatus}' для '{tmAddr}'");
            ShowToast("Новое состояние сигнала установлено");
        }
        #endregion

        #region RaiseFlag

        /// <summary>
        /// Raises flags on a registered signal; no telecontrol permission is required.
        /// </summary>
        private void RaiseTmStatusFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            RaiseTmStatusFlag(tmStatus, flags);
        }

        private void RaiseTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            RaiseTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }

        private void RaiseTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            // The same data API call serves both signals and measurements; RaiseTmAnalogFlag
            // passes a TmAnalog to it.
            _infr.OikDataApi.SetTagFlagsExplicitly(tmStatus, flags);
            LogMessage($"Команда взведения флага '{flags}' для '{tmStatus.TmAddr}'");
            ShowToast("Взведён флаг сигнала");
        }
        #endregion

        #region ClearFlag

        /// <summary>
        /// Mirror of RaiseTmStatusFlag that clears the given flags instead of raising them.
        /// </summary>
        private void ClearTmStatusFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
                throw new Exception($"Не найден запрошенный сигнал: {idx}");

            ClearTmStatusFlag(tmStatus, flags);
        }

        private void ClearTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }

        private void ClearTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            _infr.OikDataApi.ClearTagFlagsExplicitly(tmStatus, flags);
            LogMessage($"Команда снятия флага '{flags}' для '{tmStatus.TmAddr}'");
            ShowToast("Снят флаг сигнала");
        }
        #endregion

        #region Teleregulate

        /// <summary>
        /// Steps a registered measurement up. An unknown index throws before the permission check.
        /// </summary>
        private void TeleregulateByStepUp(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            TeleregulateByStepUp(tmAnalog);
        }

        private void TeleregulateByStepUp(int ch, int rtu, int point)
        {
            TeleregulateByStepUp(new TmAnalog(ch, rtu, point));
        }

        private void TeleregulateByStepUp(TmAnalog tmAnalog)
        {
            // Teleregulation shares the telecontrol permission switch but throws with its own
            // message.
            if (!_isTelecontrolAllowed)
                throw new Exception("В дорасчете не разрешено выполнение команд регулирования");

            _infr.OikDataApi.TeleregulateByStepUp(tmAnalog);
            LogMessage($"Команда регулирования 'увеличить' для '{tmAnalog.TmAddr}'");
            ShowToast("Команда регулирования выдана");
        }

        private void TeleregulateByStepDown(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            TeleregulateByStepDown(tmAnalog);
        }

        private void TeleregulateByStepDown(int ch, int rtu, int point)
        {
            TeleregulateByStepDown(new TmAnalog(ch, rtu, point));
        }

        private void TeleregulateByStepDown(TmAnalog tmAnalog)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception("В дорасчете не разрешено выполнение команд регулирования");

            _infr.OikDataApi.TeleregulateByStepDown(tmAnalog);
            LogMessage($"Команда регулирования 'уменьшить' для '{tmAnalog.TmAddr}'");
            ShowToast("Команда регулирования выдана");
        }

        /// <summary>
        /// Sends an integer code for a registered measurement; the code is passed to the data API
        /// unchanged.
        /// </summary>
        private void TeleregulateByCode(int idx, int code)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            TeleregulateByCode(tmAnalog, code);
        }

        private void TeleregulateByCode(int ch, int rtu, int point, int code)
        {
            TeleregulateByCode(new TmAnalog(ch, rtu, point), code);
        }

        /// <summary>
        /// Same permission rule and logging as the step commands, with the code included in the log
        /// line.
        /// </summary>
        private void TeleregulateByCode(TmAnalog tmAnalog, int code)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception("В дорасчете не разрешено выполнение команд регулирования");

            _infr.OikDataApi.TeleregulateByCode(tmAnalog, code);
            LogMessage($"Команда регулирования '{code}' для '{tmAnalog.TmAddr}'");
            ShowToast("Команда регулирования выдана");
        }

        /// <summary>
        /// The value form receives the script's number converted to float.
        /// </summary>
        private void TeleregulateByValue(int idx, float value)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            TeleregulateByValue(tmAnalog, value);
        }

        private void TeleregulateByValue(int ch, int rtu, int point, float value)
        {
            TeleregulateByValue(new TmAnalog(ch, rtu, point), value);
        }

        /// <summary>
        /// Requires allowTelecontrol like the other teleregulation commands; the logged value is
        /// the float after conversion.
        /// </summary>
        private void TeleregulateByValue(TmAnalog tmAnalog, float value)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception("В дорасчете не разрешено выполнение команд регулирования");

            _infr.OikDataApi.TeleregulateByValue(tmAnalog, value);
            LogMessage($"Команда регулирования '{value}' для '{tmAnalog.TmAddr}'");
            ShowToast("Команда регулирования выдана");
        }
        #endregion

        #region SetValue

        /// <summary>
        /// Writes a measurement value through SetAnalog without the telecontrol permission; the
        /// registered index only supplies the address.
        /// </summary>
        private void SetTmAnalog(int idx, float newValue)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            SetTmAnalog(tmAnalog.TmAddr, newValue);
        }

        private void SetTmAnalog(int ch, int rtu, int point, float newValue)
        {
            // Uses TmType.TmAnalog, so the logged address describes a measurement.
            SetTmAnalog(new TmAddr(TmType.TmAnalog, ch, rtu, point), newValue);
        }

        private void SetTmAnalog(TmAddr tmAddr, float newValue)
        {
            _infr.OikDataApi.SetAnalog(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point, newValue);
            LogMessage($"Команда установки значения '{newValue}' для '{tmAddr}'");
            ShowToast("Новое значение измерения установлено");
        }
        #endregion

        #region RaiseAnalogFlag

        /// <summary>
        /// Analog counterpart of RaiseTmStatusFlag, using the same data API call.
        /// </summary>
        private void RaiseTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            RaiseTmAnalogFlag(tmAnalog, flags);
        }

        private void RaiseTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            RaiseTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }

        private void RaiseTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            _infr.OikDataApi.SetTagFlagsExplicitly(tmAnalog, flags);
            LogMessage($"Команда взведения флага '{flags}' для '{tmAnalog.TmAddr}'");
            ShowToast("Взведён флаг измерения");
        }
        #endregion

        #region ClearAnalogFlag

        /// <summary>
        /// Clears flags on a registered measurement; the address overload works without
        /// registration.
        /// </summary>
        private void ClearTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
                throw new Exception($"Не найдено запрошенное измерение: {idx}");

            ClearTmAnalogFlag(tmAnalog, flags);
        }

        private void ClearTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }

        private void ClearTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            _infr.OikDataApi.ClearTagFlagsExplicitly(tmAnalog, flags);
            LogMessage($"Команда снятия флага '{flags}' для '{tmAnalog.TmAddr}'");
            ShowToast("Снят флаг измерения");
        }
        #endregion

        #region Toast

        /// <summary>
        /// Informational toast shown after each successful command.
        /// </summary>
        private void ShowToast(string content)
        {
            _infr.ToastService.Show(null, content, false);
        }

        /// <summary>
        /// Used for the errors reported by InvokeScriptFunction.
        /// </summary>
        private void ShowToastError(string content)
        {
            _infr.ToastService.ShowError(null, content, true);
        }
        #endregion

        #region WindowModalService

        /// <summary>
        /// Passes the call through to the modal service; a null button text is forwarded as is.
        /// </summary>
        private void Alert(string content, string? okButtonContent = null)
        {
            _infr.WindowModalService.Alert(content, okButtonContent);
        }

        /// <summary>
        /// Returns the modal service's answer to the script as a boolean.
        /// </summary>
        private bool Confirm(string content, string? okButtonContent = null)
        {
            return _infr.WindowModalService.Confirm(content, okButtonContent);
        }

        /// <summary>
        /// The script passes arguments in the order (content, defaultValue, okButtonContent). The
        /// result is the entered text, or null when TryPrompt reports false.
        /// </summary>
        private string? Prompt(string content, string defaultValue, string? okButtonContent = null)
        {
            return _infr.WindowModalService.TryPrompt(out var value, content, okButtonContent, defaultValue) ? value : null; 
        }
        #endregion
    }
}
