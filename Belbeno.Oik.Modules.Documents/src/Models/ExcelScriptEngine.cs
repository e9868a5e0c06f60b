/*
 * Runs a user's JavaScript recalculation script for a spreadsheet document inside a Jint engine
 * and exposes host callbacks to it. The constructor registers each callback under its
 * ExcelScriptFn name after ToLowerFirstChar, defines every known TM flag as a numeric global, runs
 * the script once and records whether it defines global update and tick members. Callers then use
 * InvokeUpdate, InvokeTick or InvokeScriptFunction, and errors from the script are caught and
 * logged rather than thrown. The callbacks edit cells of the scene's work cells, register and read
 * telemetry entries keyed by an encoded address in the scene's dictionaries, and keep one text
 * file per document in the user directory.
 */
using System;
using System.IO;
using System.Linq;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Documents.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Jint;
using Jint.Parser;
using Telerik.Windows.Documents.Spreadsheet.Utilities;

namespace Belbeno.Oik.Modules.Documents.Models;

public class ExcelScriptEngine
{
    readonly IInfrastructure _infr;
    readonly ExcelScene _scene;
    readonly Guid _docId;

    /// <summary>
    /// Stays null when the script is blank; IsInit is then false too, and every entry point checks
    /// it before touching the engine.
    /// </summary>
    readonly Engine _engine;

    /// <summary>
    /// A Guid string has no dot, so ChangeExtension appends ".txt"; writeToFile, readFromFile and
    /// deleteFile all share this one file per document.
    /// </summary>
    string ScriptFileName => Path.Combine(_infr.UserDirPath, Path.ChangeExtension(_docId.ToString(), ".txt"));

    /// <summary>
    /// Set only after the script's top-level code ran without an exception; a failed load leaves
    /// it, IsUpdatable and IsTickEnabled all false.
    /// </summary>
    public bool IsInit { get; }
    public bool IsUpdatable { get; }
    public bool IsTickEnabled { get; }

    public ExcelScriptEngine(IInfrastructure infr, ExcelScene scene, Guid docId, string script)
    {
        _infr = infr;
        _scene = scene;
        _docId = docId;

        // A blank script leaves the engine unbuilt and all three flags false, so later invocations
        // do nothing.
        if (string.IsNullOrWhiteSpace(script))
            return;

        _engine = new Engine();

        // The explicit delegate casts fix the parameter and return types the script calls bind to;
        // the names come from the same ToLowerFirstChar that ExcelScriptFnInfo uses, so the help
        // catalogue and the callable names match.
        _engine
            .SetValue(ExcelScriptFn.LogDebug.ToLowerFirstChar(), (Action<string>)LogMessage)
            .SetValue(ExcelScriptFn.WriteToFile.ToLowerFirstChar(), (Action<string>)WriteToFile)
            .SetValue(ExcelScriptFn.ReadFromFile.ToLowerFirstChar(), (Func<string>)ReadFromFile)
            .SetValue(ExcelScriptFn.DeleteFile.ToLowerFirstChar(), (Action)DeleteFile)
            .SetValue(ExcelScriptFn.OverrideUpdateInterval.ToLowerFirstChar(), (Action<int>)OverrideUpdateInterval)
            .SetValue(ExcelScriptFn.OverrideTickInterval.ToLowerFirstChar(), (Action<int>)OverrideTickInterval)
            .SetValue(ExcelScriptFn.InitTmStatus.ToLowerFirstChar(), (Func<int, int, int, int>)InitTmStatus)
            .SetValue(ExcelScriptFn.InitTmAnalog.ToLowerFirstChar(), (Func<int, int, int, int>)InitTmAnalog)
            .SetValue(ExcelScriptFn.GetTmStatus.ToLowerFirstChar(), (Func<int, int>)GetTmStatus)
            .SetValue(ExcelScriptFn.IsTmStatusOn.ToLowerFirstChar(), (Func<int, bool>)IsTmStatusOn)
            .SetValue(ExcelScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), (Func<int, TmFlags, bool>)IsTmStatusFlagRaised)
            .SetValue(ExcelScriptFn.GetTmAnalog.ToLowerFirstChar(), (Func<int, float>)GetTmAnalog)
            .SetValue(ExcelScriptFn.GetTmAnalogValueString.ToLowerFirstChar(), (Func<int, string>)GetTmAnalogValueString)
            .SetValue(ExcelScriptFn.IsTmAnalogFlagRaised.ToLowerFirstChar(), (Func<int, TmFlags, bool>)IsTmAnalogFlagRaised)
            .SetValue(ExcelScriptFn.SetCellProperty.ToLowerFirstChar(), (Action<string, string, string>)SetCellProperty)
            .SetValue(ExcelScriptFn.GetCellProperty.ToLowerFirstChar(), (Func<string, string, string>)GetCellProperty)
            .SetValue(ExcelScriptFn.ClearCellsValues.ToLowerFirstChar(), (Action<string, string>)ClearCellsValues)
            .SetValue(ExcelScriptFn.ClearCellsFormatting.ToLowerFirstChar(), (Action<string, string>)ClearCellsFormatting)
            .SetValue(ExcelScriptFn.GetLastUsedRow.ToLowerFirstChar(), (Func<int>)GetLastUsedRow)
            ;

        // Values go in as doubles, the JavaScript number type, so a script can pass a flag global
        // straight to isTmStatusFlagRaised or isTmAnalogFlagRaised.
        foreach (var flagInfo in ExcelScriptTmFlags.KnownFlags)
            _engine.SetValue(flagInfo.Name, (double)(int)flagInfo.TmFlag);

        try
        {
            // Execute runs the top-level statements once, so calls such as overrideUpdateInterval
            // placed outside functions take effect at load time.
            _engine.Execute(script, new ParserOptions { Tolerant = true });

            IsInit = true;
            LogMessage("Скрипт дорасчета успешно загружен");

            // Only the presence of a global named update is checked, not that it is a function; a
            // non-function value would fail later at Invoke and be logged there.
            IsUpdatable = _engine.Global.HasProperty("update");
            if (IsUpdatable)
                LogMessage("Найдена функция обновления данных update");
            else
                LogMessage("Функция обновления данных update не найдена");

            IsTickEnabled = _engine.Global.HasProperty("tick");
            if (IsTickEnabled)
                LogMessage("Найдена функция циклического обновления tick");
        }
        catch (Exception e)
        {
            // Errors from parsing or from the top-level run land here, leaving IsInit false.
            LogMessage($"Ошибка загрузки скрипта дорасчета: {e.Message}");
        }
    }


    // Script invocation

    public void InvokeUpdate()
    {
        // No separate null check is needed, because IsInit is true only when the engine was built.
        if (!IsInit || !IsUpdatable) return;

        try { _engine.Invoke("update"); }
        catch (Exception e) { LogMessage($"Ошибка выполнения обновления данных update: {e.Message}"); }
    }

    public void InvokeTick()
    {
        if (_engine == null || !IsInit || !IsTickEnabled)
            return;

        try { _engine.Invoke("tick"); }
        catch (Exception e) { LogMessage($"Ошибка выполнения циклического обновления tick: {e.Message}"); }
    }

    /// <summary>
    /// Runs a named script function with arguments taken from one text, such as a function name
    /// with its arguments; unlike update and tick, failures are also shown to the user as an error
    /// toast.
    /// </summary>
    public void InvokeScriptFunction(string functionInfo)
    {
        // The splitting rules live in CalcScriptUtil; fnArgs is turned into an object array for
        // Invoke below.
        var (fnName, fnArgs) = CalcScriptUtil.SplitFunctionArguments(functionInfo);

        // An unloaded script is reported the same way as a missing function, so the message can
        // also mean the script failed to load.
        if (_engine == null || !IsInit || !_engine.Global.HasProperty(fnName))
        {
            LogMessage($"Скрипт дорасчета не содержит функцию: {fnName}");
            ShowToastError($"Скрипт дорасчета не содержит функцию: {fnName}");
            return;
        }

        try { _engine.Invoke(fnName, fnArgs.ToArray<object>()); }
        catch (Exception e)
        {
            LogMessage($"Ошибка выполнения функции: {e.Message}");
            ShowToastError($"Ошибка выполнения функции: {e.Message}");
        }
    }


    // Script functions

    void OverrideUpdateInterval(int interval)
    {
        // The interval in milliseconds is passed to the scene as given, with no range check here.
        _scene.OverrideUpdateInterval(interval);
        LogMessage($"Установлен интервал обновления данных: {interval}мс");
    }

    void OverrideTickInterval(int interval)
    {
        _scene.OverrideTickInterval(interval);
        LogMessage($"Установлен интервал циклического обновления tick: {interval}мс");
    }

    void LogMessage(string message)
    {
        _scene.ScriptMessageLogged.RaiseOnBackgroundThread(message);
    }


    void WriteToFile(string message)
    {
        // Overwrites the whole file on each call.
        File.WriteAllText(ScriptFileName, message);
    }

    string ReadFromFile()
    {
        var filePath = ScriptFileName;
        // A missing file reads as an empty string, so a script cannot tell a missing file from an
        // empty one.
        if (!File.Exists(filePath))
            return string.Empty;

        return File.ReadAllText(filePath);
    }

    void DeleteFile()
    {
        var filePath = ScriptFileName;
        if (!File.Exists(filePath))
            return;

        File.Delete(filePath);
    }


    // Properties

    void SetCellProperty(string cellName, string propertyName, string value)
    {
        // Absolute markers are parsed but ignored; a bad address is logged and the call returns,
        // so the script keeps running.
        if (!NameConverter.TryConvertCellNameToIndex(cellName, out var isColumnAbsolute, out var col, out var isRowAbsolute, out var row))
        {
            LogMessage($"'{propertyName}' <- '{value}' для ячейки '{cellName}' ОШИБКА: некорректный адрес");
            return;
        }

        try
        {
            // The bool result is ignored; every failure of TrySetCellProperty arrives as an
            // exception and is logged below.
            TrySetCellProperty(_scene.WorkCells[col, row], propertyName, value);
            LogMessage($"'{propertyName}' <- '{value}' для ячейки '{cellName}' успешно установлено");
        }
        catch (Exception e) { LogMessage($"'{propertyName}' <- '{value}' для ячейки {cellName} ОШИБКА: {e.Message}"); }
    }

    /// <summary>
    /// Returns true for each handled property and throws otherwise, so it never returns false.
    /// </summary>
    bool TrySetCellProperty(Telerik.Windows.Documents.Spreadsheet.Model.CellSelection cell, string propertyName, string value)
    {
        if (!ExcelScriptProperties.TryParseProperty(propertyName, out var prop))
            throw new Exception("Неизвестное имя свойства");

        switch (prop)
        {
            // A null or empty value clears the cell's value instead of writing empty text.
            case ExcelScriptProp.Text: if (string.IsNullOrEmpty(value)) cell.ClearValue(); else cell.SetCellText(value); return true;
            case ExcelScriptProp.IsBold: cell.SetCellIsBold(value); return true;
            case ExcelScriptProp.IsItalic: cell.SetCellIsItalic(value); return true;
            case ExcelScriptProp.Color: cell.SetCellColor(value); return true;
            case ExcelScriptProp.BgColor: cell.SetCellBgColor(value); return true;
            case ExcelScriptProp.BorderColor: cell.SetCellBorderColor(value); return true;
        }
        // Reached only when the name parses to an ExcelScriptProp value that the switch does not
        // handle.
        throw new Exception("Неизвестное имя свойства");
    }

    /// <summary>
    /// Returns null to the script both for a bad address and for any error reading the property.
    /// </summary>
    string GetCellProperty(string cellName, string propertyName)
    {
        if (!NameConverter.TryConvertCellNameToIndex(cellName, out
            var isColumnAbsolute, out var col, out var isRowAbsolute, out var row))
        {
            LogMessage($"ОШИБКА получения '{propertyName}' для ячейки '{cellName}: Некорректный адрес");
            return null;
        }

        try { return GetCellProperty(_scene.WorkCells[col, row], propertyName); }
        catch (Exception e)
        {
            LogMessage($"ОШИБКА получения '{propertyName}' для ячейки '{cellName}': {e.Message}");
            return null;
        }
    }

    string GetCellProperty(Telerik.Windows.Documents.Spreadsheet.Model.CellSelection cell, string propertyName)
    {
        if (!ExcelScriptProperties.TryParseProperty(propertyName, out var prop))
            throw new Exception("Неизвестное имя свойства");

        return prop switch
        {
            ExcelScriptProp.Text => cell.GetCellText(),
            ExcelScriptProp.IsBold => cell.GetCellIsBold(),
            ExcelScriptProp.IsItalic => cell.GetCellIsItalic(),
            ExcelScriptProp.Color => cell.GetCellColor(),
            ExcelScriptProp.BgColor => cell.GetCellBgColor(),
            ExcelScriptProp.BorderColor => cell.GetCellBorderColor(),
            _ => throw new Exception("Неизвестное имя свойства"),
        };
    }


    /// <summary>
    /// Both corners are parsed before anything is cleared, and the first bad address is the one
    /// reported; for A1 and D10 the block of 4 columns by 10 rows loses its contents but keeps its
    /// formatting.
    /// </summary>
    void ClearCellsValues(string firstCellName, string lastCellName)
    {
        if (!NameConverter.TryConvertCellNameToIndex(firstCellName, out var isFirstColumnAbsolute, out var firstCol, out var isFirstRowAbsolute, out var firstRow))
        {
            LogMessage($"Очистка диапазона '{firstCellName}' ОШИБКА: некорректный адрес");
            return;
        }
        if (!NameConverter.TryConvertCellNameToIndex(lastCellName, out isFirstColumnAbsolute, out var lastCol, out isFirstRowAbsolute, out var lastRow))
        {
            LogMessage($"Очистка диапазона '{lastCellName}' ОШИБКА: некорректный адрес");
            return;
        }

        // No try/catch here, so an exception from Clear goes back to the calling script.
        _scene.WorkCells[firstCol, firstRow, lastCol, lastRow].Clear(Telerik.Windows.Documents.Spreadsheet.Model.ClearType.Contents);
        LogMessage($"Очистка диапазона '{firstCellName}':'{lastCellName}' успешно выполнена");
    }

    void ClearCellsFormatting(string firstCellName, string lastCellName)
    {
        if (!NameConverter.TryConvertCellNameToIndex(firstCellName, out var isFirstColumnAbsolute, out var firstCol, out var isFirstRowAbsolute, out var firstRow))
        {
            LogMessage($"Очистка диапазона '{firstCellName}' ОШИБКА: некорректный адрес");
            return;
        }
        if (!NameConverter.TryConvertCellNameToIndex(lastCellName, out isFirstColumnAbsolute, out var lastCol, out isFirstRowAbsolute, out var lastRow))
        {
            LogMessage($"Очистка диапазона '{lastCellName}' ОШИБКА: некорректный адрес");
            return;
        }

        // Same range handling as ClearCellsValues, but only the formats are cleared and contents
        // stay.
        _scene.WorkCells[firstCol, firstRow, lastCol, lastRow].Clear(Telerik.Windows.Documents.Spreadsheet.Model.ClearType.Formats);
        LogMessage($"Очистка диапазона '{firstCellName}':'{lastCellName}' успешно выполнена");
    }

    int GetLastUsedRow()
    {
        // Reads only the first worksheet; RowIndex is zero-based, so a used range ending at index
        // 9 returns 10, the row number seen in an address like A10.
        return _scene.WorkBook.Worksheets[0].UsedCellRange.ToIndex.RowIndex + 1;
    }


    // TM

    int InitTmStatus(int ch, int rtu, int point)
    {
        // Registration is idempotent: a repeated address reuses the existing entry, and the
        // returned key is what the getTm and isTm callbacks expect.
        var addr = TmAddr.EncodeTma(ch, rtu, point);
        if (!_scene.IndexedTmStatuses.ContainsKey(addr))
        {
            var status = new TmStatus(ch, rtu, point);
            _scene.IndexedTmStatuses.Add(addr, status);
        }
        return addr;
    }

    int InitTmAnalog(int ch, int rtu, int point)
    {
        var addr = TmAddr.EncodeTma(ch, rtu, point);
        if (!_scene.IndexedTmAnalogs.ContainsKey(addr))
        {
            var analog = new TmAnalog(ch, rtu, point);
            _scene.IndexedTmAnalogs.Add(addr, analog);
        }
        return addr;
    }

    /// <summary>
    /// An unregistered key throws; unless the script catches it, the error ends the current
    /// invocation and is logged by its catch.
    /// </summary>
    int GetTmStatus(int idx)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.Status;
    }

    bool IsTmStatusOn(int idx)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.IsOn;
    }

    bool IsTmStatusFlagRaised(int idx, TmFlags flag)
    {
        if (!_scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmStatus.HasFlag(flag);
    }

    float GetTmAnalog(int idx)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        return tmAnalog.Value;
    }

    string GetTmAnalogValueString(int idx)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найдено запрошенное измерение: {idx}");

        return tmAnalog.ValueString;
    }

    bool IsTmAnalogFlagRaised(int idx, TmFlags flag)
    {
        if (!_scene.IndexedTmAnalogs.TryGetValue(idx, out var tmAnalog))
            throw new Exception($"Не найден запрошенный сигнал: {idx}");

        return tmAnalog.HasFlag(flag);
    }


    // UI

    void ShowToast(string content) => _infr.ToastService.Show(null, content);
    void ShowToastError(string content) => _infr.ToastService.ShowError(null, content);
    void Alert(string content, string okButtonContent = null) => _infr.WindowModalService.Alert(content, okButtonContent);
    bool Confirm(string content, string okButtonContent = null) => _infr.WindowModalService.Confirm(content, okButtonContent);
    /// <summary>
    /// Returns null when TryPrompt reports false, otherwise the entered text.
    /// </summary>
    string Prompt(string content, string defaultValue, string okButtonContent = null) => _infr.WindowModalService.TryPrompt(out var response, content, okButtonContent, defaultValue) ? response : null;
}
