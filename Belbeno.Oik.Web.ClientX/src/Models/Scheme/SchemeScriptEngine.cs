/*
 * Runs a mnemonic-scheme JavaScript script in a Jint engine and gives it host functions that read
 * and command telemetry points, read and write scheme element properties and show dialogs. The
 * constructor registers those functions and the known flag constants as globals, executes the
 * script once, and records whether global update and tick properties exist. The owner then drives
 * the script through InvokeUpdate, InvokeTick, NotifyOfSchemeScaleChanged and
 * InvokeScriptFunction, and each of these returns or reports an error when the engine is not
 * ready. Points are reached either by an index that an earlier InitTmStatus or InitTmAnalog call
 * placed in the shared Scene dictionaries, or by a channel, RTU and point address that needs no
 * such call. Telecontrol and teleregulation commands throw until the script has called
 * AllowTelecontrol, while set-value and flag commands are sent without that check.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Jint;
using Jint.Parser;
using System;
using System.Linq;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Движок скриптов для мнемосхем, исполняющий JS-код с использованием C#-сборки Jint. Доступ к методам и классам схемы осуществляется через
    /// глобальный контекст
    /// </summary>
    public class SchemeScriptEngine
    {
        /// <summary>
        /// Used only for toasts and modal dialogs (alert, confirm, prompt) requested by the script
        /// or by error reporting.
        /// </summary>
        private readonly IInfrastructure _infr;
        /// <summary>
        /// Every command the script issues (telecontrol, set status or analog, flag toggles,
        /// teleregulation) goes out through this API object.
        /// </summary>
        private readonly IOikHttpApi _api;
        /// <summary>
        /// Shared with the rest of the scheme: the script's init calls add entries to its status
        /// and analog dictionaries, reads go to its cached point objects, and all log and
        /// property-change notifications are raised through it.
        /// </summary>
        private readonly Scene _scene;
        /// <summary>
        /// Stays null when the script text is blank, which is why every public entry point checks
        /// it before touching the engine.
        /// </summary>
        private readonly Engine _engine;
        /// <summary>
        /// Starts false and becomes true only when the script calls AllowTelecontrol; no code here
        /// resets it. It is checked by Telecontrol and the four Teleregulate methods.
        /// </summary>
        private bool _isTelecontrolAllowed;
        /// <summary>
        /// Set only by the script through InvokeUpdateOnScaleChanged; read by
        /// NotifyOfSchemeScaleChanged to decide whether a scale change triggers update.
        /// </summary>
        private bool _shouldInvokeUpdateOnScaleChanged;

        /// <summary>
        /// True, если скрипт был корректно инициализирован
        /// </summary>
        public bool IsInit { get; }
        /// <summary>
        /// True, если скрипт содержит вызываемую функцию update и поэтому может периодически вызываться для обновления статуса и аналоговых значений элементов схемы
        /// </summary>
        public bool IsUpdatable { get; }
        /// <summary>
        /// True, если скрипт содержит вызываемую функцию tick и поэтому может периодически вызываться для обновления анимации элементов схемы
        /// </summary>
        public bool IsTickEnabled { get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="infr">Инфраструктура веб-клиента, имеющая доступ к методам показа сообщений пользователю</param>
        /// <param name="api">Методы webapi</param>
        /// <param name="scene">Объект схемы, к которой привязана текущая конфигурация</param>
        /// <param name="script">Импортируемый код скрипта</param>
        public SchemeScriptEngine(IInfrastructure infr,
                                  IOikHttpApi api,
                                  Scene scene,
                                  string script)
        {
            _infr = infr;
            _api = api;
            // The scene must be stored before anything can log, because LogMessage goes through
            // it, including calls that happen while the script itself is executing.
            _scene = scene;
            // With a blank script there is no engine and IsInit, IsUpdatable and IsTickEnabled
            // stay false, so InvokeUpdate and InvokeTick return at once and InvokeScriptFunction
            // reports every function as unknown.
            if (string.IsNullOrWhiteSpace(script))
                return;
            // All host functions must be registered before Execute, because the script's top-level
            // code runs during Execute and may already call them (init, allow, interval
            // overrides). Each global name is the SchemeScriptFn member name passed through
            // ToLowerFirstChar. The index and by-address variants are separate globals because
            // each needs its own delegate type; the delegate signature picks the matching C#
            // overload.
            _engine = new Engine();
            _engine.SetValue(SchemeScriptFn.AllowTelecontrol.ToLowerFirstChar(), new Action(AllowTelecontrol))
                   .SetValue(SchemeScriptFn.InvokeUpdateOnScaleChanged.ToLowerFirstChar(), new Action(InvokeUpdateOnScaleChanged))
                   .SetValue(SchemeScriptFn.OverrideUpdateInterval.ToLowerFirstChar(), new Action<int>(OverrideUpdateInterval))
                   .SetValue(SchemeScriptFn.OverrideTickInterval.ToLowerFirstChar(), new Action<int>(OverrideTickInterval))
                   .SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), new Action<string>(LogMessage))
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
                   .SetValue(SchemeScriptFn.Alert.ToLowerFirstChar(), new Action<string>(Alert))
                   .SetValue(SchemeScriptFn.Confirm.ToLowerFirstChar(), new Func<string, bool>(Confirm))
                   .SetValue(SchemeScriptFn.Prompt.ToLowerFirstChar(), new Func<string, string, string>(Prompt))
                   .SetValue(SchemeScriptFn.GetCurrentScale.ToLowerFirstChar(), new Func<float>(GetSceneCurrentScale))
                   .SetValue(SchemeScriptFn.SetElementProperty.ToLowerFirstChar(), new Action<int, string, string>(SetElementProperty))
                   .SetValue(SchemeScriptFn.GetElementProperty.ToLowerFirstChar(), new Func<int, string, object>(GetElementProperty));
            // Each known flag is exposed as a global number under its Name; the value is cast
            // through int to double because JavaScript numbers are doubles, so scripts can pass
            // these constants to the flag functions.
            foreach (var flag in SchemeScriptTmFlags.KnownFlags)
                _engine.SetValue(flag.Name, (double)(int)flag.TmFlag);

            try
            {
                // Tolerant parsing is requested; the script's top-level statements run here, and
                // the completion value is discarded.
                _ = _engine.Execute(script, new ParserOptions() { Tolerant = true });
                // IsInit is set only when Execute returns without throwing. Being get-only
                // properties, IsInit, IsUpdatable and IsTickEnabled can be set only in this
                // constructor, so readiness is fixed for the life of the instance.
                IsInit = true;
                LogMessage(LocalizedStrings.Scheme__CalcScript_InitSuccess);
                // HasProperty tests only that a global named update exists, not that it is a
                // function; a non-function value would make each later Invoke throw, which
                // InvokeUpdate catches and logs.
                IsUpdatable = _engine.Global.HasProperty("update");
                LogMessage(IsUpdatable ? LocalizedStrings.Scheme__CalcScript_UpdateFunctionFound : LocalizedStrings.Scheme__CalcScript_UpdateFunctionNotFound );
                // Only a found tick is logged; its absence produces no message, unlike update.
                IsTickEnabled = _engine.Global.HasProperty("tick");
                if (IsTickEnabled)
                    LogMessage(LocalizedStrings.Scheme__CalcScript_TickFunctionFound);
            }
            catch (Exception ex)
            {
                // Any parse or runtime error ends up here and leaves IsInit false, so update and
                // tick never run. Side effects of statements executed before the error, such as
                // registered points, allowed telecontrol or overridden intervals, are not undone.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_InitError, ex.Message));
            }
        }

        /// <summary>
        /// Вызов функции update, если она имеется у скрипта
        /// </summary>
        public void InvokeUpdate()
        {
            // Update runs only when an engine exists, the script executed successfully and a
            // global update was found at construction.
            if (_engine == null || !IsInit || !IsUpdatable)
                return;
            try
            {
                // Called with no arguments; any return value is ignored.
                _ = _engine.Invoke("update");
            }
            catch (Exception ex)
            {
                // Errors from update, including exceptions thrown by host functions it calls, are
                // only logged; no toast is shown, unlike InvokeScriptFunction.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_UpdateFunctionError, ex.Message));
            }
        }
        /// <summary>
        /// Вызов функции tick, если она имеется у скрипта
        /// </summary>
        public void InvokeTick()
        {
            // Same readiness rule as InvokeUpdate, using the tick flag instead.
            if (_engine == null || !IsInit || !IsTickEnabled)
                return;
            try
            {
                // Called with no arguments; the result is ignored.
                _ = _engine.Invoke("tick");
            }
            catch (Exception ex)
            {
                // Tick errors are logged only, so a failing tick does not stop later tick calls.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TickFunctionError, ex.Message));
            }
        }

        /// <summary>
        /// Вызов update при изменении масштаба схемы, если разрешено скриптом
        /// </summary>
        public void NotifyOfSchemeScaleChanged()
        {
            // The flag can be raised only by the script; InvokeUpdate still applies its own
            // readiness checks, so this does nothing for a script that failed to initialize.
            if (_shouldInvokeUpdateOnScaleChanged)
                InvokeUpdate();
        }

        /// <summary>
        /// Вызов функции произвольного JS-кода, входящего в скрипт, с предварительным разделением строки на функцию и её аргументы
        /// </summary>
        /// <param name="functionInfo">Строка, содержащая вызываемую функцию и её аргументы</param>
        public void InvokeScriptFunction(string functionInfo)
        {
            (var functionName, var args) = functionInfo.SplitFunctionArguments();
            // The function string is split before the readiness check so that the name is
            // available for the error message even when there is no engine. The name must exist as
            // a global property of the executed script.
            if (_engine == null || !IsInit || !_engine.Global.HasProperty(functionName))
            {
                // Unknown or unavailable functions are both logged and shown as an error toast,
                // because this path is started by a user action rather than by a timer.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_FunctionUnknown, functionName));
                ShowToastError(string.Format(LocalizedStrings.Scheme__CalcScript_FunctionUnknown, functionName));
                return;
            }
            try
            {
                // The parsed arguments are turned into an object array so the engine can pass them
                // to the script function as positional parameters; the result is discarded.
                _ = _engine.Invoke(functionName, args.ToArray<object>());
            }
            catch (Exception ex)
            {
                // Exceptions from the script or from host functions it calls are reported the same
                // two ways as an unknown function.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_FunctionError, ex.Message));
                ShowToastError(string.Format(LocalizedStrings.Scheme__CalcScript_FunctionError, ex.Message));
            }
        }
        #region Методы, отсылаемые в движок
        /// <summary>
        /// Позволяет задавать интервал для вызова update
        /// </summary>
        private void OverrideUpdateInterval(int interval)
        {
            // The value is forwarded unchecked, so zero or negative intervals reach the scene as
            // given.
            _scene.OverrideUpdateInterval(interval);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_OverridenUpdateInterval, interval));
        }
        /// <summary>
        /// Позволяет задавать интервал для вызова tick
        /// </summary>
        private void OverrideTickInterval(int interval)
        {
            // Same pass-through as the update interval, applied to the tick timer.
            _scene.OverrideTickInterval(interval);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_OverridenTickInterval, interval));

        }
        /// <summary>
        /// Позволяет отсылать сообщение в лог
        /// </summary>
        private void LogMessage(string message)
        {
            // Every message in this class, whether init results, command logs or errors, goes
            // through this one scene event; scripts reach it through the LogDebug global.
            _scene.InvokeScriptMessageLogged(message);
        }
        /// <summary>
        /// Разрешает отсылать телеуправляющие сигналы
        /// </summary>
        private void AllowTelecontrol()
        {
            // One-way switch: once called, telecontrol and teleregulation stay allowed for this
            // engine instance.
            _isTelecontrolAllowed = true;

            LogMessage(LocalizedStrings.Scheme__CalcScript_TelecontrolAllowed);
        }
        /// <summary>
        /// Запрашивает вызывать update при каждом изменении масштаба схемы
        /// </summary>
        private void InvokeUpdateOnScaleChanged()
        {
            // One-way as well; from now on each NotifyOfSchemeScaleChanged call runs update.
            _shouldInvokeUpdateOnScaleChanged = true;
            LogMessage(LocalizedStrings.Scheme__CalcScript_ShouldInvokeUpdateOnScaleChanged);
        }
        /// <summary>
        /// Возращает текущий масштаб мнемосхемы
        /// </summary>
        private float GetSceneCurrentScale()
        {
            // Read live from the scene on each call, so the script sees the current scale rather
            // than the one at init time.
            return _scene.SchemeCurrentScale;
        }
        /// <summary>
        /// Задаёт значение свойства элемента схемы по его ID (при этом если значение изменилось, то схема уведомляется об изменении свойства)
        /// </summary>
        /// <param name="id">ID элемента</param>
        /// <param name="propertyName">Имя свойства элемента</param>
        /// <param name="value">Устанавливаемое значение</param>
        private void SetElementProperty(int id, string propertyName, string value)
        {
            // A missing element is only logged and the call returns normally, so the script keeps
            // running; the telemetry lookups below throw instead.
            if (!_scene.IndexedElements.TryGetValue(id, out var el))
            {
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_PropertySetError, propertyName, value, id, LocalizedStrings.Scheme__CalcScript_ElementNotFound));
                return;
            }
            try
            {
                // The scene is notified only when TrySetProperty returns true. The value always
                // arrives as a string, and any conversion is left to the element.
                if (el.TrySetProperty(propertyName, value))
                    _scene.InvokeScriptPropertyChanged(el, propertyName, value);
            }
            catch (Exception ex)
            {
                // Exceptions raised by the element while setting are caught and logged, so they
                // never reach the script.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_PropertySetError, propertyName, value, id, ex.Message));
            }
        }
        /// <summary>
        /// Получает значение указанного свойства элемента схемы по его ID
        /// </summary>
        /// <param name="id">ID элемента</param>
        /// <param name="propertyName">Имя свойства элемента</param>
        private object GetElementProperty(int id, string propertyName)
        {
            // For a missing element the script gets null rather than an exception.
            if (!_scene.IndexedElements.TryGetValue(id, out var el))
            {
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_PropertyGetError, propertyName, id, LocalizedStrings.Scheme__CalcScript_ElementNotFound));
                return null;
            }
            try
            {
                // The element's property value is returned as an object and handed back to the
                // script as is.
                return el.GetProperty(propertyName);
            }
            catch (Exception ex)
            {
                // Errors while reading also yield null, so the script cannot tell a failed read
                // from a null property value.
                LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_PropertyGetError, propertyName, id, ex.Message));
                return null;
            }
        }
        /// <summary>
        /// Добавляет ТС и возвращает индекс по базовому адресу
        /// </summary>
        /// <param name="ch">Номер канала</param>
        /// <param name="rtu">Номер ОК</param>
        /// <param name="point">Номер точки</param>
        /// <returns>Индекс по базовому адресу</returns>
        private int InitTmStatus(int ch, int rtu, int point)
        {
            // The index is derived from the address alone, so the same channel, RTU and point
            // always give the same index. A repeated call returns it without replacing the
            // existing entry, which keeps that object's current values.
            var idx = TmAddr.EncodeTma(ch, rtu, point);
            if (_scene.IndexedTmStatuses.ContainsKey(idx))
                return idx;
            // The new point goes into the scene's shared dictionary; the returned index is what
            // the script must pass to every index-based status function.
            _scene.IndexedTmStatuses.Add(idx, new TmStatus(ch, rtu, point));
            return idx;
        }
        /// <summary>
        /// Добавляет ТИт и возвращает его индекс по базовому адресу
        /// </summary>
        /// <param name="ch">Номер канала</param>
        /// <param name="rtu">Номер ОК</param>
        /// <param name="point">Номер точки</param>
        /// <returns>Индекс по базовому адресу</returns>
        private int InitTmAnalog(int ch, int rtu, int point)
        {
            var idx = TmAddr.EncodeTma(ch, rtu, point);
            if (_scene.IndexedTmAnalogs.ContainsKey(idx))
                return idx;
            _scene.IndexedTmAnalogs.Add(idx, new TmAnalog(ch, rtu, point));
            return idx;
        }
        /// <summary>
        /// Обёртка над TmStatus.GetTmStatus()
        /// </summary>
        private int GetTmStatus(int idx)
        {
            // An index not registered through InitTmStatus throws; the exception leaves the script
            // call and is logged by the catch of whichever public method started it.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            // The value comes from the point object the scene holds; nothing is fetched from the
            // server here.
            return tm.Status;
        }
        /// <summary>
        /// Обёртка над TmStatus.IsTmStatusOn()
        /// </summary>
        private bool IsTmStatusOn(int idx)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            // Same lookup rule; returns the cached on/off state.
            return tm.IsOn;
        }
        /// <summary>
        /// Обёртка над TmStatus.IsTmStatusFlagRaised()
        /// </summary>
        private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            // True when the cached point has the given flag raised.
            return tm.HasFlag(flag);
        }
        /// <summary>
        /// Обёртка над TmAnalog.GetTmAnalog()
        /// </summary>
        private float GetTmAnalog(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            // Analog lookups use the separate analog dictionary, so an index registered only as a
            // status still throws here.
            return tm.Value;
        }
        /// <summary>
        ///  Обёртка над TmAnalog.GetTmAnalogValueString()
        /// </summary>
        private string GetTmAnalogValueString(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            // Returns the point's own text form of its value, cached like Value.
            return tm.ValueString;
        }
        /// <summary>
        /// Обёртка над TmAnalog.IsTmAnalogFlagRaised()
        /// </summary>
        private bool IsTmAnalogFlagRaised(int idx, TmFlags flag)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            // Flag test on the cached analog point.
            return tm.HasFlag(flag);
        }
        /// <summary>
        /// Обёртка над TmStatus.Telecontrol() по индексу
        /// </summary>
        private void Telecontrol(int idx, int newStatus)
        {
            // Index form: the point must have been registered through InitTmStatus, otherwise this
            // throws before any permission check.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            // The registered point object is passed on, so its address is used for the command.
            Telecontrol(tm, newStatus);
        }
        /// <summary>
        /// Обёртка над TmStatus.Telecontrol()
        /// </summary>
        private void Telecontrol(int ch, int rtu, int point, int newStatus)
        {
            // By-address form builds a temporary point that is not added to the scene dictionary,
            // so it needs no earlier init call.
            Telecontrol(new TmStatus(ch, rtu, point), newStatus);
        }
        /// <summary>
        /// Обёртка над TmStatus.Telecontrol()
        /// </summary>
        private void Telecontrol(TmStatus tmStatus, int newStatus)
        {
            // The permission check comes before the API call, so nothing is sent when telecontrol
            // has not been allowed.
            if (!_isTelecontrolAllowed)
                throw new Exception(LocalizedStrings.Scheme__CalcScript_TelecontrolNotAllowed);
            // Any positive status means On and everything else Off: 1 or 2 send On, 0 or -1 send
            // Off. The last argument is passed as false.
            _api.Telecontrol(tmStatus, newStatus > 0 ? TmControlCommand.On : TmControlCommand.Off, false);
            // Logging and the toast happen only after the API call returns; if it throws, neither
            // happens and the exception reaches the script's caller.
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TelecontrolLogMessage, newStatus, tmStatus.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Инвертирует значение указанного индекса ТС
        /// </summary>
        /// <param name="idx">Индекс ТС</param>
        /// <exception cref="Exception">Возникает исключение, если не удаётся найти указанное ТС</exception>
        private void SwitchTmStatus(int idx)
        {
            // A throw expression keeps the not-found rule of the other index lookups in a single
            // statement.
            var tm = _scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus)
                ? tmStatus
                : throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            // The target is the inverse of the cached state: IsOn true sends 0, false sends 1. It
            // goes through SetTmStatus, so it needs no telecontrol permission.
            SetTmStatus(tm, !tm.IsOn ? 1 : 0);
        }
        /// <summary>
        /// Обёртка над TmStatus.SetStatus()
        /// </summary>
        private void SetTmStatus(int idx, int newStatus)
        {
            // Index form of SetTmStatus, with the usual not-found exception.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            SetTmStatus(tm, newStatus);
        }
        /// <summary>
        /// Обёртка над TmStatus.SetStatus()
        /// </summary>
        private void SetTmStatus(int ch, int rtu, int point, int newStatus)
        {
            // By-address form; the temporary point is not registered in the scene.
            SetTmStatus(new TmStatus(ch, rtu, point), newStatus);
        }
        /// <summary>
        /// Обёртка над TmStatus.SetStatus()
        /// </summary>
        private void SetTmStatus(TmStatus tmStatus, int newStatus)
        {
            // Sent without the telecontrol permission check, and the status value is passed
            // unchanged, unlike Telecontrol, which reduces it to On or Off.
            _api.SetStatus(tmStatus, newStatus);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_SetStatusLogMessage, newStatus, tmStatus.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag() по индексу
        /// </summary>
        private void RaiseTmStatusFlag(int idx, TmFlags flags)
        {
            // Index form; the point must be registered as a status.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            RaiseTmStatusFlag(tm, flags);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag()
        /// </summary>
        private void RaiseTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            // By-address form; the point is built on the spot and not kept.
            RaiseTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag()
        /// </summary>
        private void RaiseTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            // Raise and clear share one API call and differ only in the command value; the flags
            // argument may combine several flag constants.
            _api.ToggleStatusFlags(tmStatus, flags, TmToggleFlagCommand.Raise);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_RaiseFlagLogMessage, flags, tmStatus.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag() по индексу
        /// </summary>
        private void ClearTmStatusFlag(int idx, TmFlags flags)
        {
            // Index form of clearing status flags.
            if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmStatusNotFound, idx));
            ClearTmStatusFlag(tm, flags);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag()
        /// </summary>
        private void ClearTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmStatusFlag(new TmStatus(ch, rtu, point), flags);
        }
        /// <summary>
        /// Обёртка над TmStatus.ToggleStatusFlag()
        /// </summary>
        private void ClearTmStatusFlag(TmStatus tmStatus, TmFlags flags)
        {
            // Same call as raising, with the Clear command.
            _api.ToggleStatusFlags(tmStatus, flags, TmToggleFlagCommand.Clear);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_ClearFlagLogMessage, flags, tmStatus.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepUp() по индексу
        /// </summary>
        private void TeleregulateByStepUp(int idx)
        {
            // Index form; the point must be registered through InitTmAnalog.
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            TeleregulateByStepUp(tm);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepUp()
        /// </summary>
        private void TeleregulateByStepUp(int ch, int rtu, int point)
        {
            // By-address form; the temporary analog is not added to the scene.
            TeleregulateByStepUp(new TmAnalog(ch, rtu, point));
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepUp()
        /// </summary>
        private void TeleregulateByStepUp(TmAnalog tmAnalog)
        {
            // Teleregulation uses the same telecontrol permission and is refused before anything
            // is sent.
            if (!_isTelecontrolAllowed)
                throw new Exception(LocalizedStrings.Scheme__CalcScript_TelecontrolNotAllowed);
            // Step up carries no value; the last argument is passed as false.
            _api.TeleregulateByStepUp(tmAnalog, false);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TeleregulateByStepUpLogMessage, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepDown() по индексу
        /// </summary>
        private void TeleregulateByStepDown(int idx)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            TeleregulateByStepDown(tm);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepDown()
        /// </summary>
        private void TeleregulateByStepDown(int ch, int rtu, int point)
        {
            TeleregulateByStepDown(new TmAnalog(ch, rtu, point));
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByStepDown()
        /// </summary>
        private void TeleregulateByStepDown(TmAnalog tmAnalog)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(LocalizedStrings.Scheme__CalcScript_TelecontrolNotAllowed);
            // Same pattern as step up, with the step-down API call.
            _api.TeleregulateByStepDown(tmAnalog, false);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TeleregulateByStepDownLogMessage, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByCode() по индексу
        /// </summary>
        private void TeleregulateByCode(int idx, int code)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            TeleregulateByCode(tm, code);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByCode()
        /// </summary>
        private void TeleregulateByCode(int ch, int rtu, int point, int code)
        {
            TeleregulateByCode(new TmAnalog(ch, rtu, point), code);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByCode()
        /// </summary>
        private void TeleregulateByCode(TmAnalog tmAnalog, int code)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(LocalizedStrings.Scheme__CalcScript_TelecontrolNotAllowed);
            // The code is forwarded unchanged; no range check is done here.
            _api.TeleregulateByCode(tmAnalog, code, false);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TeleregulateByCodeLogMessage, code, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByValue() по индексу
        /// </summary>
        private void TeleregulateByValue(int idx, float value)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            TeleregulateByValue(tm, value);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByValue()
        /// </summary>
        private void TeleregulateByValue(int ch, int rtu, int point, float value)
        {
            TeleregulateByValue(new TmAnalog(ch, rtu, point), value);
        }
        /// <summary>
        /// Обёртка над TmAnalog.TeleregulateByValue()
        /// </summary>
        private void TeleregulateByValue(TmAnalog tmAnalog, float value)
        {
            if (!_isTelecontrolAllowed)
                throw new Exception(LocalizedStrings.Scheme__CalcScript_TelecontrolNotAllowed);
            // The value is forwarded unchanged after the permission check.
            _api.TeleregulateByValue(tmAnalog, value, false);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_TeleregulateByValueLogMessage, value, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.SetAnalog() по индексу
        /// </summary>
        private void SetTmAnalog(int idx, float newValue)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            SetTmAnalog(tm, newValue);
        }
        /// <summary>
        /// Обёртка над TmAnalog.SetAnalog()
        /// </summary>
        private void SetTmAnalog(int ch, int rtu, int point, float newValue)
        {
            SetTmAnalog(new TmAnalog(ch, rtu, point), newValue);
        }
        /// <summary>
        /// Обёртка над TmAnalog.SetAnalog()
        /// </summary>
        private void SetTmAnalog(TmAnalog tmAnalog, float newValue)
        {
            // Writing an analog value is not gated by the telecontrol permission.
            _api.SetAnalog(tmAnalog, newValue);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_SetAnalogLogMessage, newValue, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag() по индексу
        /// </summary>
        private void RaiseTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            RaiseTmAnalogFlag(tm, flags);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag()
        /// </summary>
        private void RaiseTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            RaiseTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag()
        /// </summary>
        private void RaiseTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            // Raising analog flags uses the analog variant of the toggle call with the Raise
            // command.
            _api.ToggleAnalogFlags(tmAnalog, flags, TmToggleFlagCommand.Raise);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_RaiseFlagLogMessage, flags, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag() по индексу
        /// </summary>
        private void ClearTmAnalogFlag(int idx, TmFlags flags)
        {
            if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tm))
                throw new Exception(string.Format(LocalizedStrings.Scheme__CalcScript_TmAnalogNotFound, idx));
            ClearTmAnalogFlag(tm, flags);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag()
        /// </summary>
        private void ClearTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
        {
            ClearTmAnalogFlag(new TmAnalog(ch, rtu, point), flags);
        }
        /// <summary>
        /// Обёртка над TmAnalog.ToggleAnalogFlag()
        /// </summary>
        private void ClearTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
        {
            // Clearing analog flags uses the same call with the Clear command.
            _api.ToggleAnalogFlags(tmAnalog, flags, TmToggleFlagCommand.Clear);
            LogMessage(string.Format(LocalizedStrings.Scheme__CalcScript_ClearFlagLogMessage, flags, tmAnalog.TmAddr));
            ShowToast(LocalizedStrings.Command_Issued);
        }
        /// <summary>
        /// Показ тоста
        /// </summary>
        private void ShowToast(string content)
        {
            // Also used after each issued command to confirm it to the user.
            _infr.ShowToast(content);
        }
        /// <summary>
        /// Показ тоста
        /// </summary>
        private void ShowToastError(string content)
        {
            // Used for errors from InvokeScriptFunction and exposed to scripts.
            _infr.ShowToastError(content);
        }
        /// <summary>
        /// Показ Alert
        /// </summary>
        private void Alert(string content)
        {
            // Shown through the infrastructure; the script gets no return value.
            _infr.Alert(content);
        }
        /// <summary>
        /// Показ Confirm с двумя кнопками, возвращает true, если была выбрана кнопка OK
        /// </summary>
        private bool Confirm(string content)
        {
            // The user's answer is returned to the script as a boolean when the call completes.
            return _infr.Confirm(content);
        }
        /// <summary>
        /// Показ Prompt
        /// </summary>
        /// <param name="defaultValue">Значение поля ввода по умолчанию</param>
        /// <returns>Возвращает строку, введённую пользователем в поле, или null, если была выбрана кнопка Cancel</returns>
        private string Prompt(string content, string defaultValue = "")
        {
            // The script must supply both strings, since the registered delegate takes two string
            // parameters.
            return _infr.Prompt(content, defaultValue);
        }
        #endregion
    }
}
