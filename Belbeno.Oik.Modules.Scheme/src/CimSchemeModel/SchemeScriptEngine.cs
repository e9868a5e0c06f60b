/*
 * Hosts a Jint JavaScript engine for one scheme document. The constructor registers host callbacks
 * and flag constants as script globals, runs the script once, and records whether the run
 * succeeded and whether a global `update` exists. Callers then drive the script through
 * InvokeUpdate, NotifyOfSchemeScaleChanged and InvokeScriptFunction. The script in turn calls the
 * private methods to read and write scene elements and Tm signals, send commands through
 * OikDataApi, show toasts and dialogs, and keep one text file per document. Two flags start false
 * and are set only by script calls: one gates telecontrol and teleregulate commands, the other
 * gates the scale-change update. Script errors raised in the constructor, InvokeUpdate and
 * InvokeScriptFunction are caught and logged through the scene's ScriptMessageLogged event.
 */
using System.IO;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Jint;
using Jint.Native.Object;
using Jint.Parser;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// The script runs only in the constructor, so an instance is bound to one script, scene and docId
/// for its whole life; changing the script means building a new instance.
/// </summary>
public class SchemeScriptEngine
{
    /// <summary>
    /// Supplies the user directory for the script file, OikDataApi for commands, and the toast and
    /// modal window services used by the UI callbacks.
    /// </summary>
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Source of the indexed elements, Tm statuses and Tm analogs the script reads and writes, and
    /// the owner of the events this class raises; InitTmStatus and InitTmAnalog add entries to its
    /// maps.
    /// </summary>
    private readonly Scene _scene;
    /// <summary>
    /// Used only to build the per-document script file name.
    /// </summary>
    private readonly Guid _docId;
    /// <summary>
    /// Stays null when the constructor receives a blank script, which is why each public entry
    /// point checks it before touching the engine.
    /// </summary>
    private readonly Engine? _engine;
    /// <summary>
    /// False until the script calls the AllowTelecontrol callback, and never reset afterwards. It
    /// is checked only by the core Telecontrol and Teleregulate overloads; set-status, set-analog
    /// and flag commands do not consult it.
    /// </summary>
    private bool _isTelecontrolAllowed;
    /// <summary>
    /// Set only by the InvokeUpdateOnScaleChanged callback and never cleared, so once the script
    /// opts in, every NotifyOfSchemeScaleChanged call runs `update`.
    /// </summary>
    private bool _shouldInvokeUpdateOnScaleChanged;

    /// <summary>
    /// One file per document in the user directory. For example, a docId whose string form is the
    /// usual hyphenated GUID has no dot, so ChangeExtension simply appends ".txt", giving
    /// "&lt;UserDirPath&gt;/&lt;guid&gt;.txt".
    /// </summary>
    private string ScriptFileName => Path.Combine(_infr.UserDirPath, Path.ChangeExtension(_docId.ToString(), ".txt"));

    /// <summary>
    /// True only when Execute finished without throwing; a blank or failing script leaves it false.
    /// </summary>
    public bool IsInit { get; }
    /// <summary>
    /// True only when loading succeeded and the script's global object has an `update` property; it
    /// is computed once, so functions defined later by the script are not picked up here.
    /// </summary>
    public bool IsUpdatable { get; }

    public SchemeScriptEngine(IInfrastructure infr, Scene scene, Guid docId, string? script)
    {
        _infr = infr;
        _scene = scene;
        _docId = docId;

        // Null, empty or whitespace-only scripts create no engine, so IsInit and IsUpdatable stay
        // false and every later call either does nothing or reports a missing function.
        if (string.IsNullOrWhiteSpace(script))
            return;

        _engine = new Engine();

        // Each callback is registered under the ToLowerFirstChar form of its SchemeScriptFn name.
        // The explicit delegate casts select one overload of methods such as Telecontrol and
        // SetTmStatus, pairing the by-index variant with the short name and the channel/rtu/point
        // variant with the ByAddr name.
        _engine
            .SetValue(SchemeScriptFn.AllowTelecontrol.ToLowerFirstChar(), ((Action)AllowTelecontrol))
            .SetValue(SchemeScriptFn.InvokeUpdateOnScaleChanged.ToLowerFirstChar(), ((Action)InvokeUpdateOnScaleChanged))
            .SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), ((Action<string>)LogMessage))
            .SetValue(SchemeScriptFn.WriteToFile.ToLowerFirstChar(), ((Action<string>)WriteToFile))
            .SetValue(SchemeScriptFn.ReadFromFile.ToLowerFirstChar(), ((Func<string>)ReadFromFile))
            .SetValue(SchemeScriptFn.DeleteFile.ToLowerFirstChar(), ((Action)DeleteFile))
            .SetValue(SchemeScriptFn.InitTmStatus.ToLowerFirstChar(), ((Func<int, int, int, int>)InitTmStatus))
            .SetValue(SchemeScriptFn.InitTmAnalog.ToLowerFirstChar(), ((Func<int, int, int, int>)InitTmAnalog))
            .SetValue(SchemeScriptFn.GetTmStatus.ToLowerFirstChar(), ((Func<int, int>)GetTmStatus))
            .SetValue(SchemeScriptFn.IsTmStatusOn.ToLowerFirstChar(), ((Func<int, bool>)IsTmStatusOn))
            .SetValue(SchemeScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), ((Func<int, TmFlags, bool>)IsTmStatusFlagRaised))
            .SetValue(SchemeScriptFn.GetTmAnalog.ToLowerFirstChar(), ((Func<int, float>)GetTmAnalog))
            .SetValue(SchemeScriptFn.GetTmAnalogValueString.ToLowerFirstChar(), ((Func<int, string>)GetTmAnalogValueString))
            .SetValue(SchemeScriptFn.IsTmAnalogFlagRaised.ToLowerFirstChar(), ((Func<int, TmFlags, bool>)IsTmAnalogFlagRaised))
            .SetValue(SchemeScriptFn.Telecontrol.ToLowerFirstChar(), ((Action<int, int>)Telecontrol))
            .SetValue(SchemeScriptFn.TelecontrolByAddr.ToLowerFirstChar(), ((Action<int, int, int, int>)Telecontrol))
            .SetValue(SchemeScriptFn.SwitchTmStatus.ToLowerFirstChar(), ((Action<int>)SwitchTmStatus))
            .SetValue(SchemeScriptFn.SetTmStatus.ToLowerFirstChar(), ((Action<int, int>)SetTmStatus))
            .SetValue(SchemeScriptFn.SetTmStatusByAddr.ToLowerFirstChar(), ((Action<int, int, int, int>)SetTmStatus))
            .SetValue(SchemeScriptFn.RaiseTmStatusFlag.ToLowerFirstChar(), ((Action<int, TmFlags>)RaiseTmStatusFlag))
            .SetValue(SchemeScriptFn.RaiseTmStatusFlagByAddr.ToLowerFirstChar(), ((Action<int, int, int, TmFlags>)RaiseTmStatusFlag))
            .SetValue(SchemeScriptFn.ClearTmStatusFlag.ToLowerFirstChar(), ((Action<int, TmFlags>)ClearTmStatusFlag))
            .SetValue(SchemeScriptFn.ClearTmStatusFlagByAddr.ToLowerFirstChar(), ((Action<int, int, int, TmFlags>)ClearTmStatusFlag))
            .SetValue(SchemeScriptFn.TeleregulateByStepUp.ToLowerFirstChar(), ((Action<int>)TeleregulateByStepUp))
            .SetValue(SchemeScriptFn.TeleregulateByStepUpByAddr.ToLowerFirstChar(), ((Action<int, int, int>)TeleregulateByStepUp))
            .SetValue(SchemeScriptFn.TeleregulateByStepDown.ToLowerFirstChar(), ((Action<int>)TeleregulateByStepDown))
            .SetValue(SchemeScriptFn.TeleregulateByStepDownByAddr.ToLowerFirstChar(), ((Action<int, int, int>)TeleregulateByStepDown))
            .SetValue(SchemeScriptFn.TeleregulateByCode.ToLowerFirstChar(), ((Action<int, int>)TeleregulateByCode))
            .SetValue(SchemeScriptFn.TeleregulateByCodeByAddr.ToLowerFirstChar(), ((Action<int, int, int, int>)TeleregulateByCode))
            .SetValue(SchemeScriptFn.TeleregulateByValue.ToLowerFirstChar(), ((Action<int, float>)TeleregulateByValue))
            .SetValue(SchemeScriptFn.TeleregulateByValueByAddr.ToLowerFirstChar(), ((Action<int, int, int, float>)TeleregulateByValue))
            .SetValue(SchemeScriptFn.SetTmAnalog.ToLowerFirstChar(), ((Action<int, float>)SetTmAnalog))
            .SetValue(SchemeScriptFn.SetTmAnalogByAddr.ToLowerFirstChar(), ((Action<int, int, int, float>)SetTmAnalog))
            .SetValue(SchemeScriptFn.RaiseTmAnalogFlag.ToLowerFirstChar(), ((Action<int, TmFlags>)RaiseTmAnalogFlag))
            .SetValue(SchemeScriptFn.RaiseTmAnalogFlagByAddr.ToLowerFirstChar(), ((Action<int, int, int, TmFlags>)RaiseTmAnalogFlag))
            .SetValue(SchemeScriptFn.ClearTmAnalogFlag.ToLowerFirstChar(), ((Action<int, TmFlags>)ClearTmAnalogFlag))
            .SetValue(SchemeScriptFn.ClearTmAnalogFlagByAddr.ToLowerFirstChar(), ((Action<int, int, int, TmFlags>)ClearTmAnalogFlag))
            .SetValue(SchemeScriptFn.ShowToast.ToLowerFirstChar(), ((Action<string>)ShowToast))
            .SetValue(SchemeScriptFn.ShowToastError.ToLowerFirstChar(), ((Action<string>)ShowToastError))
            .SetValue(SchemeScriptFn.Alert.ToLowerFirstChar(), ((Action<string, string?>)Alert))
            .SetValue(SchemeScriptFn.Confirm.ToLowerFirstChar(), ((Func<string, string?, bool>)Confirm))
            .SetValue(SchemeScriptFn.Prompt.ToLowerFirstChar(), ((Func<string, string?, string?, string?>)Prompt))
            .SetValue(SchemeScriptFn.GetCurrentScale.ToLowerFirstChar(), ((Func<float>)GetSceneCurrentScale))
            .SetValue(SchemeScriptFn.SetProperty.ToLowerFirstChar(), ((Action<Guid, string, string?>)SetElementProperty))
            .SetValue(SchemeScriptFn.GetProperty.ToLowerFirstChar(), ((Func<Guid, string, object?>)GetElementProperty));

        // Each known flag is exposed as a global integer, so a script can pass it to the flag
        // callbacks, whose TmFlags parameter receives that integer value. These globals must be
        // registered before Execute so top-level script code can use them.
        foreach (var info in SchemeScriptTmFlags.KnownFlags)
            _engine.SetValue(info.Name, (int)info.TmFlag);

        try
        {
            // Top-level script code runs here with every callback already registered. Exceptions
            // from the parser, from the script, or from callbacks it calls during load all land in
            // the catch below.
            _engine.Execute(script, new ParserOptions() { Tolerant = true });
            IsInit = true;

            LogMessage("Скрипт дорасчета успешно загружен");

            // Only the presence of a global property named `update` is tested, not whether its
            // value is callable.
            IsUpdatable = _engine.Global.HasProperty("update");

            if (IsUpdatable)
                LogMessage("Найдена функция обновления данных update");
            else
                LogMessage("Функция обновления данных update не найдена");
        }
        catch (Exception ex)
        {
            // Load failures are only logged; IsInit stays false, which disables InvokeUpdate and
            // makes InvokeScriptFunction report every function as missing.
            LogMessage($"Ошибка загрузки скрипта дорасчета: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs the script's `update` function when loading succeeded and one was found. Otherwise it
    /// returns silently, so callers can invoke it on every data change without checking state
    /// first.
    /// </summary>
    public void InvokeUpdate()
    {
        if (_engine == null || (!IsInit || !IsUpdatable))
            return;

        try
        {
            // Not-found exceptions thrown by the lookup callbacks and gate exceptions from the
            // command callbacks abort the script call and, unless the script catches them, end up
            // in the catch below.
            _engine.Invoke("update");
        }
        catch (Exception ex)
        {
            // Update errors are only logged, with no toast, unlike errors in InvokeScriptFunction.
            LogMessage($"Ошибка выполнения обновления данных update: {ex.Message}");
        }
    }

    /// <summary>
    /// Called on scheme scale changes; it forwards to InvokeUpdate only after the script has opted
    /// in, so scripts that never call that callback see no extra updates.
    /// </summary>
    public void NotifyOfSchemeScaleChanged()
    {
        if (_shouldInvokeUpdateOnScaleChanged)
            InvokeUpdate();
    }

    /// <summary>
    /// Calls a named global script function with arguments parsed from one string by
    /// CalcScriptUtil.SplitFunctionArguments. This is the entry point for script functions
    /// triggered from outside the update cycle.
    /// </summary>
    public void InvokeScriptFunction(string functionInfo)
    {
        var (functionName, args) = CalcScriptUtil.SplitFunctionArguments(functionInfo);

        // A missing engine, a failed load and an undefined function all produce the same not-found
        // message in both the log and an error toast.
        if (_engine == null || !IsInit || !_engine.Global.HasProperty(functionName))
        {
            LogMessage($"Скрипт дорасчета не содержит функцию: {functionName}");
            ShowToastError($"Скрипт дорасчета не содержит функцию: {functionName}");
            return;
        }

        try
        {
            // Arguments are passed as an object array so Jint converts each one to a script value.
            _engine.Invoke(functionName, args.ToArray<object>());
        }
        catch (Exception ex)
        {
            // Failures are both logged and shown as an error toast, because this path is triggered
            // directly and should give visible feedback.
            LogMessage($"Ошибка выполнения функции: {ex.Message}");
            ShowToastError($"Ошибка выполнения функции: {ex.Message}");
        }
    }

    /// <summary>
    /// Shared sink for host diagnostics and for the script's debug-log callback. The event is
    /// raised on a background thread, so handlers must not assume the UI thread.
    /// </summary>
    private void LogMessage(string message)
    {
        _scene.ScriptMessageLogged.RaiseOnBackgroundThread(message);
    }

    /// <summary>
    /// Overwrites the whole per-document file on each call, so the file holds only the last written
    /// text.
    /// </summary>
    private void WriteToFile(string message)
    {
        File.WriteAllText(ScriptFileName, message);
    }

    /// <summary>
    /// A missing file reads as an empty string, so a script cannot tell "never written" from
    /// "written empty".
    /// </summary>
    private string ReadFromFile()
    {
        var fn = ScriptFileName;
        if (!File.Exists(fn))
            return string.Empty;

        return File.ReadAllText(fn);
    }

    /// <summary>
    /// Deleting a file that does not exist is a no-op rather than an error.
    /// </summary>
    private void DeleteFile()
    {
        var fn = ScriptFileName;
        if (!File.Exists(fn))
            return;

        File.Delete(fn);
    }

    /// <summary>
    /// Unlocks the telecontrol and teleregulate callbacks for the rest of this instance's life;
    /// calling it again only logs again.
    /// </summary>
    private void AllowTelecontrol()
    {
        _isTelecontrolAllowed = true;
        LogMessage("Разрешено выполнение команд ТУ");
    }

    /// <summary>
    /// Opt-in read by NotifyOfSchemeScaleChanged.
    /// </summary>
    private void InvokeUpdateOnScaleChanged()
    {
        _shouldInvokeUpdateOnScaleChanged = true;
        LogMessage("При изменении масштаба схемы будет вызываться обновление");
    }

    private float GetSceneCurrentScale()
    {
        return _scene.SchemeCurrentScale;
    }

    /// <summary>
    /// Writes a property on a scene element found by ID. Unknown IDs and setter exceptions are
    /// logged, never thrown to the script. ScriptPropertyChanged fires, on the calling thread, only
    /// when TrySetProperty reports success, so rejected values raise no event.
    /// </summary>
    private void SetElementProperty(Guid id, string propertyName, string? value)
    {
        if (!_scene.IndexedElements.TryGetValue(id, out var el))
        {
            LogMessage($"'{propertyName}' <- '{value}' для ID {id} ОШИБКА: Элемент с таким ID не найден");
            return;
        }

        try
        {
            if (el.TrySetProperty(propertyName, value))
                _scene.ScriptPropertyChanged.RaiseOnCurrentThread(el, (propertyName, value));
        }
        catch (Exception e)
        {
            LogMessage($"'{propertyName}' <- '{value}' для ID {id} ОШИБКА: {e.Message}");
        }
    }

    /// <summary>
    /// Returns null both for an unknown ID and for a getter that throws, so the script sees null in
    /// either case; the reason appears only in the log.
    /// </summary>
    private object? GetElementProperty(Guid id, string propertyName)
    {
        if (!_scene.IndexedElements.TryGetValue(id, out var el))
        {
            LogMessage($"ОШИБКА получения '{propertyName}' для ID {id}: Элемент с таким ID не найден");
            return null;
        }

        try
        {
            return el.GetProperty(propertyName);
        }
        catch (Exception e)
        {
            LogMessage($"ОШИБКА получения '{propertyName}' для ID {id}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Registers a status in the scene if absent and returns its encoded index, which the by-index
    /// callbacks expect. Repeat calls return the same index and keep the existing entry, so scripts
    /// can call it safely on every load.
    /// </summary>
    private int InitTmStatus(int ch, int rtu, int point)
    {
        var idx = TmAddr.EncodeTma(ch, rtu, point);

        if (!_scene.IndexedTmStatuses.ContainsKey(idx))
            _scene.IndexedTmStatuses.Add(idx, new TmStatus(ch, rtu, point));

        return idx;
    }

    /// <summary>
    /// Analog counterpart of InitTmStatus, with the same keep-existing behaviour.
    /// </summary>
    private int InitTmAnalog(int ch, int rtu, int point)
    {
        var idx = TmAddr.EncodeTma(ch, rtu, point);

        if (!_scene.IndexedTmAnalogs.ContainsKey(idx))
            _scene.IndexedTmAnalogs.Add(idx, new TmAnalog(ch, rtu, point));

        return idx;
    }

    /// <summary>
    /// Unlike the element property callbacks, the Tm getters throw on an unknown index, aborting
    /// the script call. An index must therefore come from InitTmStatus or already be present in the
    /// scene.
    /// </summary>
    private int GetTmStatus(int idx)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.Status;
    }

    private bool IsTmStatusOn(int idx)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.IsOn;
    }

    private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.HasFlag(flag);
    }

    /// <summary>
    /// Reads the value held by the scene's analog object; it throws for indexes not registered in
    /// IndexedTmAnalogs.
    /// </summary>
    private float GetTmAnalog(int idx)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        return tmAnalog.Value;
    }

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

    /// <summary>
    /// By-index telecontrol: the index must already be in the scene, and the lookup happens before
    /// the permission check.
    /// </summary>
    private void Telecontrol(int idx, int newStatus)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        Telecontrol(tmStatus, newStatus);
    }

    /// <summary>
    /// By-address telecontrol builds a fresh TmStatus that is not added to the scene, so it works
    /// without a prior InitTmStatus call.
    /// </summary>
    private void Telecontrol(int ch, int rtu, int point, int newStatus)
    {
        var tmStatus = new TmStatus(ch, rtu, point);

        Telecontrol(tmStatus, newStatus);
    }

    /// <summary>
    /// Common telecontrol path. The permission check comes first. The log and the toast follow the
    /// OikDataApi call, so a throwing call produces neither.
    /// </summary>
    private void Telecontrol(TmStatus tmStatus, int newStatus)
    {
        if (!_isTelecontrolAllowed)
            throw new Exception($"В дорасчете не разрешено выполнение команд ТУ");

        _infr.OikDataApi.TelecontrolExplicitly(tmStatus, newStatus, PreferApi.No);

        LogMessage($"Команда ТУ '{newStatus}' для '{tmStatus.TmAddr}'");
        ShowToast("Команда ТУ выдана");
    }

    /// <summary>
    /// Toggles by sending the opposite of the scene's current IsOn: on sends 0, off sends 1. It
    /// uses SetTmStatus, so it is not gated by the telecontrol permission.
    /// </summary>
    private void SwitchTmStatus(int idx)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        SetTmStatus(tmStatus.TmAddr, tmStatus.IsOn ? 0 : 1);
    }

    /// <summary>
    /// Resolves the index to the stored object's address and delegates to the address overload.
    /// </summary>
    private void SetTmStatus(int idx, int newStatus)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        SetTmStatus(tmStatus.TmAddr, newStatus);
    }

    /// <summary>
    /// Builds a status-type address directly from channel, rtu and point, with no scene lookup.
    /// </summary>
    private void SetTmStatus(int ch, int rtu, int point, int newStatus)
    {
        var tmAddr = new TmAddr(TmType.Status, ch, rtu, point);
        
        SetTmStatus(tmAddr, newStatus);
    }

    /// <summary>
    /// Common set-status path: it passes the address parts to OikDataApi.SetStatus, then logs and
    /// shows a toast.
    /// </summary>
    private void SetTmStatus(TmAddr tmAddr, int newStatus)
    {
        _infr.OikDataApi.SetStatus(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point, newStatus, PreferApi.No);

        LogMessage($"Команда установки состояния '{newStatus}' для '{tmAddr}'");
        ShowToast("Новое состояние сигнала установлено");
    }

    /// <summary>
    /// By-index flag raise; an unknown index throws before any API call.
    /// </summary>
    private void RaiseTmStatusFlag(int idx, TmFlags flags)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        RaiseTmStatusFlag(tmStatus, flags);
    }

    /// <summary>
    /// By-address variant using a fresh TmStatus outside the scene.
    /// </summary>
    private void RaiseTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
    {
        var tmStatus = new TmStatus(ch, rtu, point);

        RaiseTmStatusFlag(tmStatus, flags);
    }

    /// <summary>
    /// Raises flags through SetTagFlagsExplicitly. No permission check applies here.
    /// </summary>
    private void RaiseTmStatusFlag(TmStatus tmStatus, TmFlags flags)
    {
        _infr.OikDataApi.SetTagFlagsExplicitly(tmStatus, flags, PreferApi.No);

        LogMessage($"Команда взведения флага '{flags}' для '{tmStatus.TmAddr}'");
        ShowToast("Взведён флаг сигнала");
    }

    private void ClearTmStatusFlag(int idx, TmFlags flags)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        ClearTmStatusFlag(tmStatus, flags);
    }

    private void ClearTmStatusFlag(int ch, int rtu, int point, TmFlags flags)
    {
        var tmStatus = new TmStatus(ch, rtu, point);

        ClearTmStatusFlag(tmStatus, flags);
    }

    /// <summary>
    /// Mirror of RaiseTmStatusFlag using ClearTagFlagsExplicitly.
    /// </summary>
    private void ClearTmStatusFlag(TmStatus tmStatus, TmFlags flags)
    {
        _infr.OikDataApi.ClearTagFlagsExplicitly(tmStatus, flags, PreferApi.No);

        LogMessage($"Команда снятия флага '{flags}' для '{tmStatus.TmAddr}'");
        ShowToast("Снят флаг сигнала");
    }

    /// <summary>
    /// The four teleregulate families (step up, step down, code, value) share one shape. The index
    /// overload looks up the scene analog, the address overload builds a fresh TmAnalog, and the
    /// core overload checks the permission, calls OikDataApi, then logs and shows a toast.
    /// </summary>
    private void TeleregulateByStepUp(int idx)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        TeleregulateByStepUp(tmAnalog);
    }

    private void TeleregulateByStepUp(int ch, int rtu, int point)
    {
        var tmAnalog = new TmAnalog(ch, rtu, point);

        TeleregulateByStepUp(tmAnalog);
    }

    /// <summary>
    /// Throws when the script has not allowed commands, before anything is sent.
    /// </summary>
    private void TeleregulateByStepUp(TmAnalog tmAnalog)
    {
        if (!_isTelecontrolAllowed)
            throw new Exception($"В дорасчете не разрешено выполнение команд регулирования");

        _infr.OikDataApi.TeleregulateByStepUp(tmAnalog, PreferApi.No);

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
        var tmAnalog = new TmAnalog(ch, rtu, point);

        TeleregulateByStepDown(tmAnalog);
    }

    private void TeleregulateByStepDown(TmAnalog tmAnalog)
    {
        if (!_isTelecontrolAllowed)
            throw new Exception($"В дорасчете не разрешено выполнение команд регулирования");

        _infr.OikDataApi.TeleregulateByStepDown(tmAnalog, PreferApi.No);

        LogMessage($"Команда регулирования 'уменьшить' для '{tmAnalog.TmAddr}'");
        ShowToast("Команда регулирования выдана");
    }

    private void TeleregulateByCode(int idx, int code)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        TeleregulateByCode(tmAnalog, code);
    }

    private void TeleregulateByCode(int ch, int rtu, int point, int code)
    {
        var tmAnalog = new TmAnalog(ch, rtu, point);

        TeleregulateByCode(tmAnalog, code);
    }

    /// <summary>
    /// The code is passed through to OikDataApi unchanged; the log records it as given.
    /// </summary>
    private void TeleregulateByCode(TmAnalog tmAnalog, int code)
    {
        if (!_isTelecontrolAllowed)
            throw new Exception($"В дорасчете не разрешено выполнение команд регулирования");

        _infr.OikDataApi.TeleregulateByCode(tmAnalog, code, PreferApi.No);

        LogMessage($"Команда регулирования '{code}' для '{tmAnalog.TmAddr}'");
        ShowToast("Команда регулирования выдана");
    }

    private void TeleregulateByValue(int idx, float value)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        TeleregulateByValue(tmAnalog, value);
    }

    private void TeleregulateByValue(int ch, int rtu, int point, float value)
    {
        var tmAnalog = new TmAnalog(ch, rtu, point);

        TeleregulateByValue(tmAnalog, value);
    }

    /// <summary>
    /// The float value is forwarded as is.
    /// </summary>
    private void TeleregulateByValue(TmAnalog tmAnalog, float value)
    {
        if (!_isTelecontrolAllowed)
            throw new Exception($"В дорасчете не разрешено выполнение команд регулирования");

        _infr.OikDataApi.TeleregulateByValue(tmAnalog, value, PreferApi.No);

        LogMessage($"Команда регулирования '{value}' для '{tmAnalog.TmAddr}'");
        ShowToast("Команда регулирования выдана");
    }

    /// <summary>
    /// Uses the stored analog's address, so the written value goes to the same channel, rtu and
    /// point the scene tracks.
    /// </summary>
    private void SetTmAnalog(int idx, float newValue)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        SetTmAnalog(tmAnalog.TmAddr, newValue);
    }

    private void SetTmAnalog(int ch, int rtu, int point, float newValue)
    {
        // Builds an analog-type address directly, with no scene lookup or registration.
        var tmAddr = new TmAddr(TmType.Analog, ch, rtu, point);

        SetTmAnalog(tmAddr, newValue);
    }

    /// <summary>
    /// Common set-analog path. No permission check applies; it logs and shows a toast after
    /// OikDataApi.SetAnalog returns.
    /// </summary>
    private void SetTmAnalog(TmAddr tmAddr, float newValue)
    {
        _infr.OikDataApi.SetAnalog(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point, newValue, PreferApi.No);

        LogMessage($"Команда установки значения '{newValue}' для '{tmAddr}'");
        ShowToast($"Новое значение измерения установлено");
    }

    private void RaiseTmAnalogFlag(int idx, TmFlags flags)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        RaiseTmAnalogFlag(tmAnalog, flags);
    }

    private void RaiseTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
    {
        var tmAnalog = new TmAnalog(ch, rtu, point);

        RaiseTmAnalogFlag(tmAnalog, flags);
    }

    /// <summary>
    /// Same flag API as the status variant, called with an analog tag.
    /// </summary>
    private void RaiseTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
    {
        _infr.OikDataApi.SetTagFlagsExplicitly(tmAnalog, flags, PreferApi.No);

        LogMessage($"Команда взведения флага '{flags}' для '{tmAnalog.TmAddr}'");
        ShowToast("Взведён флаг измерения");
    }

    private void ClearTmAnalogFlag(int idx, TmFlags flags)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        ClearTmAnalogFlag(tmAnalog, flags);
    }

    private void ClearTmAnalogFlag(int ch, int rtu, int point, TmFlags flags)
    {
        var tmAnalog = new TmAnalog(ch, rtu, point);

        ClearTmAnalogFlag(tmAnalog, flags);
    }

    /// <summary>
    /// Clears analog flags through ClearTagFlagsExplicitly; no permission check applies.
    /// </summary>
    private void ClearTmAnalogFlag(TmAnalog tmAnalog, TmFlags flags)
    {
        _infr.OikDataApi.ClearTagFlagsExplicitly(tmAnalog, flags, PreferApi.No);

        LogMessage($"Команда снятия флага '{flags}' для '{tmAnalog.TmAddr}'");
        ShowToast("Снят флаг измерения");
    }

    /// <summary>
    /// Informational toast used after successful commands.
    /// </summary>
    private void ShowToast(string content)
    {
        _infr.ToastService.Show(null, content, false);
    }

    /// <summary>
    /// Error toast, used both by InvokeScriptFunction and by the script's own error-toast callback.
    /// </summary>
    private void ShowToastError(string content)
    {
        _infr.ToastService.ShowError(null, content, true);
    }

    private void Alert(string content, string? okButtonContent = null)
    {
        _infr.WindowModalService.Alert(content, okButtonContent);
    }

    /// <summary>
    /// Returns the user's choice to the script as a boolean.
    /// </summary>
    private bool Confirm(string content, string? okButtonContent = null)
    {
        return _infr.WindowModalService.Confirm(content, okButtonContent);
    }

    /// <summary>
    /// The parameters are reordered when calling TryPrompt, which takes the OK button text before
    /// the default value. Null is returned whenever TryPrompt reports failure.
    /// </summary>
    private string? Prompt(string content, string? defaultValue, string? okButtonContent = null)
    {
        if (!_infr.WindowModalService.TryPrompt(out string? answer, content, okButtonContent, defaultValue))
            return null;

        return answer;
    }
}
