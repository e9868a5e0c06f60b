// Stand-in for Telerik Documents (Telerik.Windows.Documents.Spreadsheet, Telerik.Documents.Common.Model):
// a workbook of worksheets whose cells keep a value and simple formatting (bold, italic, fore colour,
// solid fill, outline border), defined names, and sheet protection.
using System.Collections;
using System.Globalization;
using System.Windows.Media;
using Telerik.Documents.Common.Model;
using Telerik.Windows.Documents.Spreadsheet.Model.Protection;
using Telerik.Windows.Documents.Spreadsheet.Utilities;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Telerik.Windows.Controls")]

namespace Telerik.Documents.Common.Model
{
    /// <summary>
    /// Keeps each worksheet as a dictionary from cell index to a raw value and a few formats, with
    /// no formula evaluation, number formats, theme colours or undo, unlike Telerik's model.
    /// Setters on a CellSelection create the cells they touch and raise WorkbookContentChanged,
    /// which SuspendLayoutUpdate can hold back until the matching ResumeLayoutUpdate.
    /// </summary>
    public class ThemableColor : IEquatable<ThemableColor>
    {
        public ThemableColor(Color color) => LocalValue = color;
        public Color LocalValue { get; }
        public bool Equals(ThemableColor other) => other != null && other.LocalValue == LocalValue;
        public override bool Equals(object obj) => obj is ThemableColor c && Equals(c);
        public override int GetHashCode() => LocalValue.GetHashCode();
        public override string ToString() => LocalValue.ToString();
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.Model.Protection
{
    public class WorksheetProtectionOptions
    {
        public static WorksheetProtectionOptions Default { get; } = new();
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.Utilities
{
    /// <summary>Converts between cell indexes and A1 names.</summary>
    public static class NameConverter
    {
        public static string ConvertColumnIndexToName(int columnIndex)
        {
            var name = "";
            for (var n = columnIndex + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        public static string ConvertCellIndexToName(int rowIndex, int columnIndex) => "$" + ConvertColumnIndexToName(columnIndex) + "$" + (rowIndex + 1).ToString(CultureInfo.InvariantCulture);

        public static bool TryConvertCellNameToIndex(string cellName, out bool isRowAbsolute, out int rowIndex, out bool isColumnAbsolute, out int columnIndex)
        {
            var s = (cellName ?? "").Trim();
            isColumnAbsolute = s.StartsWith("$");
            var digit = s.IndexOfAny("0123456789".ToCharArray());
            isRowAbsolute = digit > 0 && s[digit - 1] == '$';
            return TryConvertCellNameToIndex(s, out rowIndex, out columnIndex);
        }

        public static bool TryConvertCellNameToIndex(string cellName, out int rowIndex, out int columnIndex)
        {
            rowIndex = columnIndex = -1;
            var s = (cellName ?? "").Replace("$", "").Trim().ToUpperInvariant();
            var i = 0;
            var col = 0;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z') col = col * 26 + (s[i++] - 'A' + 1);
            if (i == 0 || !int.TryParse(s[i..], NumberStyles.None, CultureInfo.InvariantCulture, out var row) || row < 1) return false;
            rowIndex = row - 1;
            columnIndex = col - 1;
            return true;
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public struct SizeI
    {
        public SizeI(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    public enum CellValueType { Empty, Number, Boolean, Text, Formula, Error }

    public interface ICellValue
    {
        string RawValue { get; }
        CellValueType ValueType { get; }
    }

    public class CellValue : ICellValue
    {
        public CellValue(string rawValue, CellValueType type)
        {
            RawValue = rawValue ?? "";
            ValueType = type;
        }

        public static CellValue Empty { get; } = new("", CellValueType.Empty);
        public string RawValue { get; }
        public CellValueType ValueType { get; }
        public override string ToString() => RawValue;
    }

    /// <summary>An error value a cell shows (#NUM!, ...).</summary>
    public class ErrorCellValue : CellValue
    {
        public ErrorCellValue(string errorText) : base(errorText, CellValueType.Error) { }

        public static ErrorCellValue NumberErrorCellValue { get; } = new("#NUM!");
    }

    /// <summary>
    /// Telerik's RangePropertyValue also has IsIndeterminate for ranges whose cells differ, but
    /// this one only carries the first cell's value.
    /// </summary>
    public class RangePropertyValue<T>
    {
        public RangePropertyValue(T value) => Value = value;

        public T Value { get; }
    }

    public interface IFill { }

    public enum PatternType { None, Solid }

    public class PatternFill : IFill, IEquatable<PatternFill>
    {
        public static PatternFill Default { get; } = new(PatternType.None, Colors.Transparent, Colors.Transparent);

        public PatternFill(PatternType patternType, Color patternColor, Color backgroundColor)
            : this(patternType, new ThemableColor(patternColor), new ThemableColor(backgroundColor)) { }

        public PatternFill(PatternType patternType, ThemableColor patternColor, ThemableColor backgroundColor)
        {
            PatternType = patternType;
            PatternColor = patternColor;
            BackgroundColor = backgroundColor;
        }

        public PatternType PatternType { get; }
        public ThemableColor PatternColor { get; }
        public ThemableColor BackgroundColor { get; }

        public bool Equals(PatternFill other) => other != null && other.PatternType == PatternType && Equals(other.PatternColor, PatternColor) && Equals(other.BackgroundColor, BackgroundColor);
        public override bool Equals(object obj) => obj is PatternFill f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(PatternType, PatternColor, BackgroundColor);
    }

    public enum CellBorderStyle { None, Thin }

    public class CellBorder
    {
        public static CellBorder Default { get; } = new(CellBorderStyle.None, new ThemableColor(Colors.Black));

        public CellBorder(CellBorderStyle style, ThemableColor color)
        {
            Style = style;
            Color = color;
        }

        public CellBorderStyle Style { get; }
        public ThemableColor Color { get; }
    }

    /// <summary>An outline border: the same border on every side (kept as its left one).</summary>
    public class CellBorders
    {
        CellBorders(CellBorder border) => Left = border;

        public CellBorder Left { get; }

        public static CellBorders CreateOutline(CellBorder border) => new(border);
    }

    public enum ClearType { All, Contents, Formats }

    /// <summary>One cell's content and format.</summary>
    internal sealed class CellData
    {
        public CellValue Value = CellValue.Empty;
        public bool IsBold, IsItalic;
        public ThemableColor ForeColor;
        public IFill Fill;
        public CellBorders Borders;
    }

    public sealed class CellIndex : IEquatable<CellIndex>
    {
        public CellIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public bool Equals(CellIndex other) => other is not null && other.RowIndex == RowIndex && other.ColumnIndex == ColumnIndex;
        public override bool Equals(object obj) => obj is CellIndex c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(RowIndex, ColumnIndex);
        public static bool operator ==(CellIndex a, CellIndex b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(CellIndex a, CellIndex b) => !(a == b);
        public override string ToString() => NameConverter.ConvertCellIndexToName(RowIndex, ColumnIndex).Replace("$", "");
    }

    /// <summary>A rectangular range of cells of one worksheet; setters apply to every cell of it, getters read the first.</summary>
    public class CellSelection
    {
        readonly Worksheet _sheet;

        internal CellSelection(Worksheet sheet, CellIndex from, CellIndex to)
        {
            _sheet = sheet;
            FromIndex = from;
            ToIndex = to;
        }

        public CellIndex FromIndex { get; }
        public CellIndex ToIndex { get; }

        IEnumerable<CellData> Each()
        {
            for (var r = FromIndex.RowIndex; r <= ToIndex.RowIndex; r++)
                for (var c = FromIndex.ColumnIndex; c <= ToIndex.ColumnIndex; c++)
                    yield return _sheet.Cell(r, c, true);
        }

        CellData First => _sheet.Cell(FromIndex.RowIndex, FromIndex.ColumnIndex, false);

        void Set(Action<CellData> change)
        {
            foreach (var d in Each()) change(d);
            _sheet.Workbook?.RaiseContentChanged();
        }

        public void SetValue(string value) => Set(d => d.Value = value is { Length: > 0 } && value[0] == '=' ? new CellValue(value, CellValueType.Formula) : new CellValue(value, value is null or "" ? CellValueType.Empty : double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out _) ? CellValueType.Number : CellValueType.Text));
        public void SetValue(double value) => Set(d => d.Value = new CellValue(value.ToString("R", CultureInfo.InvariantCulture), CellValueType.Number));
        public void SetValue(bool value) => Set(d => d.Value = new CellValue(value ? "TRUE" : "FALSE", CellValueType.Boolean));
        /// <summary>
        /// The date is kept as its OLE Automation serial number with no date format, so it reads
        /// back as a plain number; Telerik also gives the cell a date format.
        /// </summary>
        public void SetValue(DateTime value) => Set(d => d.Value = new CellValue(value.ToOADate().ToString("R", CultureInfo.InvariantCulture), CellValueType.Number));
        public void SetValue(ICellValue value) => Set(d => d.Value = value as CellValue ?? new CellValue(value?.RawValue, value?.ValueType ?? CellValueType.Empty));
        public void SetValueAsText(string value) => Set(d => d.Value = new CellValue(value, CellValueType.Text));
        public void ClearValue() => Set(d => d.Value = CellValue.Empty);
        public RangePropertyValue<ICellValue> GetValue() => new(First?.Value ?? CellValue.Empty);

        public void SetIsBold(bool value) => Set(d => d.IsBold = value);
        public void ClearIsBold() => SetIsBold(false);
        public RangePropertyValue<bool> GetIsBold() => new(First?.IsBold ?? false);
        public void SetIsItalic(bool value) => Set(d => d.IsItalic = value);
        public void ClearIsItalic() => SetIsItalic(false);
        public RangePropertyValue<bool> GetIsItalic() => new(First?.IsItalic ?? false);
        public void SetForeColor(ThemableColor value) => Set(d => d.ForeColor = value);
        public void ClearForeColor() => SetForeColor(null);
        public RangePropertyValue<ThemableColor> GetForeColor() => new(First?.ForeColor ?? new ThemableColor(Colors.Black));
        public void SetFill(IFill value) => Set(d => d.Fill = value);
        public void ClearFill() => SetFill(null);
        public RangePropertyValue<IFill> GetFill() => new(First?.Fill ?? PatternFill.Default);
        public void SetBorders(CellBorders value) => Set(d => d.Borders = value);
        public void ClearBorders() => SetBorders(null);
        public CellBorders GetBorders() => First?.Borders ?? CellBorders.CreateOutline(CellBorder.Default);

        public void Clear(ClearType type) => Set(d =>
        {
            if (type is ClearType.All or ClearType.Contents) d.Value = CellValue.Empty;
            if (type is ClearType.All or ClearType.Formats)
            {
                d.IsBold = d.IsItalic = false;
                d.ForeColor = null;
                d.Fill = null;
                d.Borders = null;
            }
        });
    }

    /// <summary>A worksheet's cells by [row, column] or [CellIndex].</summary>
    public class Cells
    {
        readonly Worksheet _sheet;
        internal Cells(Worksheet sheet) => _sheet = sheet;

        public CellSelection this[int rowIndex, int columnIndex] => new(_sheet, new CellIndex(rowIndex, columnIndex), new CellIndex(rowIndex, columnIndex));
        public CellSelection this[CellIndex index] => new(_sheet, index, index);
        public CellSelection this[int fromRow, int fromColumn, int toRow, int toColumn] => new(_sheet, new CellIndex(fromRow, fromColumn), new CellIndex(toRow, toColumn));
        public CellSelection this[CellIndex from, CellIndex to] => new(_sheet, from, to);
    }

    public class ColumnWidth
    {
        /// <summary>
        /// isCustom is dropped here, while Telerik's ColumnWidth keeps it as IsCustom.
        /// </summary>
        public ColumnWidth(double value, bool isCustom) => Value = value;

        public double Value { get; }
    }

    public class ColumnSelection
    {
        readonly Worksheet _sheet;
        readonly int _column;

        internal ColumnSelection(Worksheet sheet, int column)
        {
            _sheet = sheet;
            _column = column;
        }

        /// <summary>Sets the width (in character widths of about 7 pixels) to the longest text in the column.</summary>
        public void AutoFitWidth()
        {
            var longest = _sheet.UsedCells.Where(c => c.Key.ColumnIndex == _column).Select(c => c.Value.Value.RawValue.Length).DefaultIfEmpty(8).Max();
            _sheet.ColumnWidths[_column] = (longest + 2) * 7.0;
        }

        public void SetWidth(ColumnWidth width) => _sheet.ColumnWidths[_column] = width.Value;
    }

    public class Columns
    {
        readonly Worksheet _sheet;
        internal Columns(Worksheet sheet) => _sheet = sheet;
        public ColumnSelection this[int index] => new(_sheet, index);
    }

    public class Notes
    {
        /// <summary>The sheet shows no notes: there is nothing to hide.</summary>
        public void HideAll()
        {
        }
    }

    public abstract class Sheet
    {
        public string Name { get; set; }
    }

    public class Worksheet : Sheet
    {
        readonly Dictionary<CellIndex, CellData> _cells = new();
        string _password;

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Cells = new Cells(this);
            Columns = new Columns(this);
        }

        public Workbook Workbook { get; }
        public Cells Cells { get; }
        public Columns Columns { get; }
        public Notes Notes { get; } = new();
        public bool IsProtected { get; private set; }
        internal Dictionary<int, double> ColumnWidths { get; } = new();
        internal IEnumerable<KeyValuePair<CellIndex, CellData>> UsedCells => _cells;

        /// <summary>The smallest range holding every non-empty cell.</summary>
        public CellSelection UsedCellRange => _cells.Count == 0
            ? Cells[0, 0]
            : Cells[new CellIndex(_cells.Keys.Min(k => k.RowIndex), _cells.Keys.Min(k => k.ColumnIndex)), new CellIndex(_cells.Keys.Max(k => k.RowIndex), _cells.Keys.Max(k => k.ColumnIndex))];

        internal CellData Cell(int row, int column, bool create)
        {
            var key = new CellIndex(row, column);
            if (_cells.TryGetValue(key, out var d)) return d;
            if (!create) return null;
            return _cells[key] = new CellData();
        }

        /// <summary>
        /// The options argument is ignored, and only a flag and the password are kept, so
        /// protection here restricts nothing; Telerik's worksheet keeps the options' permissions.
        /// </summary>
        public void Protect(string password, WorksheetProtectionOptions options)
        {
            _password = password;
            IsProtected = true;
        }

        public bool Unprotect(string password)
        {
            if (IsProtected && password != _password) return false;
            IsProtected = false;
            return true;
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly Workbook _workbook;
        readonly List<Worksheet> _sheets = new();

        internal WorksheetCollection(Workbook workbook) => _workbook = workbook;

        public int Count => _sheets.Count;
        public Worksheet this[int index] => _sheets[index];

        public Worksheet Add()
        {
            var n = _sheets.Count + 1;
            while (_sheets.Any(s => s.Name == "Sheet" + n)) n++;
            return Add("Sheet" + n);
        }

        internal Worksheet Add(string name)
        {
            var sheet = new Worksheet(_workbook, name);
            _sheets.Add(sheet);
            _workbook.ActiveWorksheet ??= sheet;
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ISpreadsheetName
    {
        string Name { get; }
        string RefersTo { get; }
        string Comment { get; }
    }

    internal sealed class SpreadsheetName : ISpreadsheetName
    {
        public string Name { get; init; }
        public string RefersTo { get; init; }
        public string Comment { get; init; }
    }

    /// <summary>The workbook's defined names ("name" → "='Sheet'!$A$1").</summary>
    public class NameCollection : IEnumerable<ISpreadsheetName>
    {
        readonly List<ISpreadsheetName> _names = new();

        /// <summary>
        /// relativeIndex and isVisible are not stored here, while Telerik's defined names keep
        /// both.
        /// </summary>
        public ISpreadsheetName Add(string name, string refersTo, CellIndex relativeIndex = default, string comment = null, bool isVisible = true)
        {
            if (_names.Any(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"The name '{name}' already exists.");
            var n = new SpreadsheetName { Name = name, RefersTo = refersTo, Comment = comment };
            _names.Add(n);
            return n;
        }

        public ISpreadsheetName Add(string name, string refersTo, int rowIndex, int columnIndex, string comment = null, bool isSpreadsheetNameVisible = true) =>
            Add(name, refersTo, new CellIndex(rowIndex, columnIndex), comment, isSpreadsheetNameVisible);

        public bool Remove(string name) => _names.RemoveAll(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;

        public IEnumerator<ISpreadsheetName> GetEnumerator() => _names.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Only the IsEnabled flag exists here, while Telerik's WorkbookHistory also records changes
    /// for Undo and Redo.
    /// </summary>
    public class WorkbookHistory
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class Workbook
    {
        public Workbook() => Worksheets = new WorksheetCollection(this);

        public WorksheetCollection Worksheets { get; }
        public NameCollection Names { get; } = new();
        public WorkbookHistory History { get; } = new();
        public Worksheet ActiveWorksheet { get; set; }
        public Worksheet ActiveSheet
        {
            get => ActiveWorksheet;
            set => ActiveWorksheet = value;
        }

        /// <summary>The sheets (here all worksheets).</summary>
        public IEnumerable<Sheet> Sheets => Worksheets;

        public event EventHandler WorkbookContentChanged;

        int _suspended;
        bool _changedWhileSuspended;

        /// <summary>Holds back content-change notifications until ResumeLayoutUpdate, which reports them once.</summary>
        public void SuspendLayoutUpdate() => _suspended++;

        public void ResumeLayoutUpdate()
        {
            if (_suspended == 0 || --_suspended > 0 || !_changedWhileSuspended) return;
            _changedWhileSuspended = false;
            WorkbookContentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseContentChanged()
        {
            if (_suspended > 0)
            {
                _changedWhileSuspended = true;
                return;
            }
            WorkbookContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
