/*
 * Loads an xlsx workbook from bytes and links its defined names of the form TC/TT device.x.y, with
 * an optional fourth part, to cells on the first sheet, keeping one TmStatus or TmAnalog per TMA
 * key. CreateWorkBook must run before InitNamedData, which reads WorkBook.Names and WorkCells.
 * Incoming records update those shared objects through UpdateChangedTmStatuses and
 * UpdateChangedTmAnalogs. The cells are rewritten only when InvalidateTmBindings runs after
 * NotifyTmChanged has set the shared _tmChanged flag. Retro series go to DataCells, and the script
 * wrappers do nothing until InitScriptEngine has created an engine.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;
using Serilog;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Models;

public class ExcelScene
{
    private ExcelScene()
    {
        ScriptMessageLogged = new EventHandlerCollection<string>();
    }
    public ExcelScene(ILogger logger) : this()
    {
        Logger = logger;
    }
    public async Task CreateWorkBook(byte[] content)
    {
        // Content that cannot be imported faults this task, so the awaiting caller sees the error.
        if (!TryImportWorkBook(content))
        {
            throw new InvalidOperationException("Import workbook error");
        }

        WorkCells = WorkBook.Worksheets.ElementAt(0).Cells;
        // WorkCells is always the first worksheet. DataCells is the second one, or the first again
        // when the workbook has only one sheet, so series output then lands beside the bound
        // cells.
        DataCells = WorkBook.Worksheets.ElementAtOrDefault(1)?.Cells ?? WorkCells;
        HideNotes();
    }

    /// <summary>
    /// Static and independent of any instance: builds a workbook with a single sheet and sets a
    /// value in cell A1.
    /// </summary>
    public static Workbook CreateEmptyWorkbook()
    {
        var workbook = new Workbook();
        var ws = workbook.Worksheets.Add();
        ws.Cells[0,0].SetValue("");
        return workbook;
    }

    public Workbook WorkBook { get; private set; }
    public Cells WorkCells { get; private set; }
    public Cells DataCells { get; private set; }

    public ExcelSettings ExcelSettings { get; set; }
    public bool IsEditMode { get; set; }

    /// <summary>
    /// Both overrides stay 0 until a script calls OverrideUpdateInterval or OverrideTickInterval.
    /// </summary>
    public int OverridenUpdateInterval { get; private set; }
    public int OverridenTickInterval { get; private set; }
    public bool IsScriptTickEnabled => _scriptEngine?.IsTickEnabled ?? false;

    public ILogger Logger { get; }
    public EventHandlerCollection<string> ScriptMessageLogged { get; }

    /// <summary>
    /// Holds every binding made by the Handle methods. One TmStatus or TmAnalog can back several
    /// tags, for example its value cell and its name cell.
    /// </summary>
    private List<ExcelTmTag> ExcelTmTags { get; } = [];
    /// <summary>
    /// Keyed by TmAddr.ToTma(), so all cells bound to the same address share one object.
    /// </summary>
    public Dictionary<int, TmStatus> IndexedTmStatuses { get; } = [];
    public Dictionary<int, TmAnalog> IndexedTmAnalogs { get; } = [];

    public List<ExcelSeries> Series { get; } = [];

    public bool HasTelemetry => IndexedTmStatuses.Count > 0 || IndexedTmAnalogs.Count > 0;

    private void HideNotes()
    {
        foreach (var worksheet in WorkBook.Worksheets)
        {
            worksheet.Notes.HideAll();
        }
    }


    /// <summary>
    /// On failure WorkBook keeps its previous value, and the exception is logged only at Debug
    /// level.
    /// </summary>
    private bool TryImportWorkBook(byte[] content)
    {
        Logger.Debug("Begin import workbook");
        try
        {
            var workbook = new XlsxFormatProvider();
            WorkBook = workbook.Import(content);
            Logger.Debug("Import workbook OK");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Import workbook error");
            return false;
        }
    }

    /// <summary>
    /// Clears the tags and series but not the indexed dictionaries, so a repeated call reuses the
    /// existing TmStatus/TmAnalog objects and appends new tags to their Reference lists.
    /// </summary>
    public void InitNamedData()
    {
        ExcelTmTags.Clear();
        Series.Clear();

        foreach (var specName in WorkBook.Names)
        {
            var spec = specName.Name;
            // The prefix test is case-sensitive; any name not starting with TC or TT is skipped.
            var tmType = spec.StartsWith("TC")
                ? TmType.TC
                : spec.StartsWith("TT") ? TmType.TT : TmType.None;
            if (tmType == TmType.None) continue;
            // Example: "TC12.3.4" splits into "TC12", "3", "4", and removing the two-character
            // prefix gives device "12".
            var parts = spec.Trim().Split('.');
            if (parts.Length < 3) continue;
            var device = parts[0].Remove(0, 2);
            var tmAddr = TmAddr.Create(tmType, device, parts[1], parts[2]);
            // Names whose address TmAddr.Create rejects with null, or whose target cell cannot be
            // resolved, are skipped silently.
            if (tmAddr == null || !TryGetIndexFromRefs(specName.RefersTo, out var rowIndex, out var colIndex)) continue;

            // The resolved row and column are always applied to the first sheet, even when the
            // name refers to another sheet.
            var cell = WorkCells[rowIndex, colIndex];
            // Exactly three parts means a plain value binding.
            if (parts.Length == 3)
            {
                if (tmType == TmType.TC)
                {
                    HandleTmStatusBinding(tmAddr, cell, ExcelBindingType.Value);
                }
                else
                {
                    HandleTmAnalogBinding(tmAddr, cell, ExcelBindingType.Value);
                }
                continue;
            }

            if (parts.Length != 4) continue;

            var excelBindingType = parts[3];
            // A fourth part starting with r or i is tried as a series spec first, e.g. "r15m"
            // gives a Retro series with 900 seconds. If parsing fails, the TC/TT checks below see
            // it and ignore it.
            if (excelBindingType[0] is 'r' or 'i' && TryParseSeriesSpec(excelBindingType, out var serieType, out var interval))
            {
                Series.Add(new ExcelSeries(tmAddr, serieType, interval, rowIndex, colIndex));
                continue;
            }

            if (tmType == TmType.TC)
            {
                if (excelBindingType == "name")
                {
                    const ExcelBindingType bindingType = ExcelBindingType.Name;

                    HandleTmStatusBinding(tmAddr, cell, bindingType);
                }
            }
            else
            {
                switch (excelBindingType)
                {
                    case "name":
                        HandleTmAnalogBinding(tmAddr, cell, ExcelBindingType.Name);
                        break;
                    case "unit":
                        HandleTmAnalogBinding(tmAddr, cell, ExcelBindingType.Unit);
                        break;
                    // Any other suffix creates no binding.
                    default:
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// Reuses the TmStatus already indexed for this key, or creates one. If Reference already holds
    /// something other than a List, the tag is not attached there but is still tracked in
    /// ExcelTmTags.
    /// </summary>
    public void HandleTmStatusBinding(TmAddr tmAddr, CellSelection cell, ExcelBindingType bindingType)
    {
        var key = tmAddr.ToTma();
        if (!IndexedTmStatuses.TryGetValue(key, out var tmStatus))
        {
            tmStatus = new TmStatus(tmAddr);
            IndexedTmStatuses.Add(key, tmStatus);
        }

        var excelTmTag = new ExcelTmStatus(tmStatus, this, cell, bindingType);

        if (tmStatus.Reference == null)
        {
            tmStatus.Reference = new List<ExcelTmTag>();
        }
        (tmStatus.Reference as List<ExcelTmTag>)?.Add(excelTmTag);

        ExcelTmTags.Add(excelTmTag);
    }

    /// <summary>
    /// Same scheme as HandleTmStatusBinding, applied to analogs.
    /// </summary>
    public void HandleTmAnalogBinding(TmAddr tmAddr, CellSelection cell, ExcelBindingType bindingType)
    {
        var key = tmAddr.ToTma();
        if (!IndexedTmAnalogs.TryGetValue(key, out var analog))
        {
            analog = new TmAnalog(tmAddr);
            IndexedTmAnalogs.Add(key, analog);
        }

        var excelTmTag = new ExcelTmAnalog(analog, this, cell, bindingType);
        if (analog.Reference == null)
        {
            analog.Reference = new List<ExcelTmTag>();
        }
        (analog.Reference as List<ExcelTmTag>)?.Add(excelTmTag);

        ExcelTmTags.Add(excelTmTag);
    }

    /// <summary>
    /// Records for unbound addresses are ignored. Only the models change here; cells are rewritten
    /// later by InvalidateTmBindings.
    /// </summary>
    public void UpdateChangedTmStatuses(IReadOnlyCollection<TmStatusRecord> tmStatuses)
    {
        foreach (var tmStatusRecord in tmStatuses)
        {
            if (IndexedTmStatuses.TryGetValue(tmStatusRecord.Tma, out var tmStatus)) tmStatus.UpdateValueFromRecord(tmStatusRecord);
        }
    }

    public void UpdateChangedTmAnalogs(IReadOnlyCollection<TmAnalogRecord> tmAnalogs)
    {
        foreach (var tmAnalogRecord in tmAnalogs)
        {
            if (IndexedTmAnalogs.TryGetValue(tmAnalogRecord.Tma, out var tmAnalog)) tmAnalog.UpdateValueFromRecord(tmAnalogRecord);
        }
    }

    /// <summary>
    /// Only value bindings subscribe. Name and unit cells are refreshed through
    /// InvalidateTmInfoBindings instead.
    /// </summary>
    public void SubscribeToTmEvents()
    {
        ExcelTmTags.Where(tag => tag.IsValueBinding).ForEach(tag => { tag.SubscribeToTmChangedEvent(); });
    }

    public void UnsubscribeFromTmEvents()
    {
        ExcelTmTags.Where(tag => tag.IsValueBinding).ForEach(tag => { tag.UnsubscribeFromTmChangedEvent(); });
    }

    public void NotifyTmChanged()
    {
        _tmChanged = true;
    }

    public void InvalidateTmInfoBindings()
    {
        ExcelTmTags.Where(tag => tag.IsInfoBinding).ForEach(tag => { tag.InvalidateCellValue(); });
    }

    public void InvalidateTmBindings()
    {
        // _tmChanged starts true, so the first call always runs. After that, nothing is written
        // until NotifyTmChanged is called again.
        if (!_tmChanged) return;
        ExcelTmTags.Where(tag => tag.IsValueBinding && tag.WasTmChanged).ForEach(tag =>
        {
            // Only tags whose own change flag is set are rewritten. Colours are left alone in edit
            // mode, and each tag's flag is reset before the global flag is cleared.
            tag.InvalidateCellValue();
            if (!IsEditMode)
                tag.InvalidateCellColors();
            tag.ResetTmChanged();
        });
        _tmChanged = false;
    }

    /// <summary>
    /// Example: "='Sheet 1'!$B$3:$C$4" gives the sheet part "='Sheet 1'". Quotes, '=' and
    /// apostrophes are stripped, and it is compared case-insensitively with each sheet name. Only
    /// the first cell of a range, "$B$3", is converted to indexes. An unmatched sheet returns false
    /// with both indexes 0.
    /// </summary>
    private bool TryGetIndexFromRefs(string refs, out int rowIndex, out int colIndex)
    {
        rowIndex=0;
        colIndex=0;
        var wRef = refs.Split("!".ToCharArray());
        foreach (var ws in WorkBook.Sheets)
        {
            if (ws.Name.Trim('\'').ToUpper() != wRef[0].Replace("\"",string.Empty).Replace("=", string.Empty).Trim('\'').ToUpper()) continue;
            return NameConverter.TryConvertCellNameToIndex(wRef[1].Split(":".ToCharArray())[0], out _, out rowIndex, out _, out colIndex);
        }

        return false;
    }

    /// <summary>
    /// Interval is in seconds: the digits between the type letter and the unit letter, times the
    /// unit factor. "i2h" gives 7200, while "r15" reads "1" with unit '5' and gives 60.
    /// </summary>
    private static bool TryParseSeriesSpec(string spec, out ExcelSeriesType type, out int interval)
    {
        interval = 0;
        if (spec[0] == 'r') type = ExcelSeriesType.Retro;
        else if (spec[0] == 'i') type = ExcelSeriesType.ImpulseArchiveInstant;
        else { type = ExcelSeriesType.Unknown; return false; }
        if (!int.TryParse(spec[1..^1], out var intervalValue)) { return false; }
        interval = intervalValue * SecondPerUnit(spec[^1]);
        return true;
    }

    /// <summary>
    /// Only h and d are recognised, in either case; every other character counts as minutes.
    /// </summary>
    private static int SecondPerUnit(char unit) =>
        char.ToLower(unit) switch
        {
            'h' => 3_600,
            'd' => 86_400,
            _ => 60,
        };

    /// <summary>
    /// Writes one row per item, starting at StartingRow: time in StartingCol and value in the next
    /// column of DataCells. Items of 1,000,000 or more leave their row unwritten but still advance
    /// the row.
    /// </summary>
    public void InsertSeries(ExcelSeries series, IReadOnlyCollection<ITmAnalogRetro> retro)
    {
        if (retro.IsNullOrEmpty()) return;
        var labelFormat = series.GetLabelFormat();
        var row = series.StartingRow;
        var col = series.StartingCol;
        foreach (var itm in retro)
        {
            if (itm.Value < 1000000)
            {
                var timeLabel = DataCells[row, col];
                timeLabel.SetValue( itm.Time);
                var valueLabel = DataCells[row, col + 1];
                valueLabel.SetValue( itm.Value);
            }
            row++;
        }
    }


    #region Script

    public void OverrideUpdateInterval(int interval) => OverridenUpdateInterval = interval;
    public void OverrideTickInterval(int interval) => OverridenTickInterval = interval;

    /// <summary>
    /// Replaces any earlier engine.
    /// </summary>
    public void InitScriptEngine(IInfrastructure infr, Guid docId, string script)
    {
        _scriptEngine = new ExcelScriptEngine(infr, this, docId, script);
    }
    public bool IsScriptInit() => _scriptEngine?.IsInit ?? false;
    public void InvokeScriptUpdate() => _scriptEngine?.InvokeUpdate();
    public void InvokeScriptTick() => _scriptEngine?.InvokeTick();
    public void InvokeScriptFunction(string functionInfo) => _scriptEngine?.InvokeScriptFunction(functionInfo);

    private ExcelScriptEngine _scriptEngine;

    #endregion
    /// <summary>
    /// Initially true so that the first InvalidateTmBindings pass writes all changed value tags.
    /// </summary>
    private bool _tmChanged = true;
}
