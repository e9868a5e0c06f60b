// Stand-in for Telerik Documents format providers: XLSX import/export of a Workbook (through ClosedXML),
// PDF export of a Workbook or a flow document (through PDFsharp), DOCX import/export of a flow document
// (through DocumentFormat.OpenXml).
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ClosedXML.Excel;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Telerik.Documents.Common.Model;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders
{
    /// <summary>
    /// Stands in for Telerik's spreadsheet and flow-document format providers, using ClosedXML,
    /// PDFsharp and the Open XML SDK. It moves only cell values, bold, italic, colours, solid
    /// fills, one outline border, column widths, defined names and paragraph runs, whereas
    /// Telerik's providers also carry number formats, merged cells, styles, tables and images.
    /// </summary>
    public interface IWorkbookFormatProvider
    {
        Workbook Import(Stream input);
        void Export(Workbook workbook, Stream output);
    }

    public abstract class BinaryWorkbookFormatProviderBase : IWorkbookFormatProvider
    {
        public abstract Workbook Import(Stream input);
        public abstract void Export(Workbook workbook, Stream output);

        public Workbook Import(byte[] input)
        {
            using var s = new MemoryStream(input);
            return Import(s);
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    using Telerik.Windows.Documents.Spreadsheet.FormatProviders;

    /// <summary>Reads and writes .xlsx: cell values, bold/italic, font colour, solid fill, outline borders, defined names.</summary>
    public class XlsxFormatProvider : BinaryWorkbookFormatProviderBase
    {
        static Color ToColor(XLColor c)
        {
            try
            {
                var d = c.Color;
                return Color.FromArgb(d.A, d.R, d.G, d.B);
            }
            catch (Exception)
            {
                return Colors.Black;
            }
        }

        static XLColor ToXl(Color c) => XLColor.FromArgb(c.A, c.R, c.G, c.B);

        public override Workbook Import(Stream input)
        {
            using var xl = new XLWorkbook(input);
            var workbook = new Workbook();
            foreach (var ws in xl.Worksheets)
            {
                var sheet = workbook.Worksheets.Add();
                sheet.Name = ws.Name;
                foreach (var cell in ws.CellsUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats))
                {
                    var target = sheet.Cells[cell.Address.RowNumber - 1, cell.Address.ColumnNumber - 1];
                    if (cell.HasFormula) target.SetValue("=" + cell.FormulaA1);
                    else if (cell.Value.IsNumber) target.SetValue(cell.Value.GetNumber());
                    else if (cell.Value.IsBoolean) target.SetValue(cell.Value.GetBoolean());
                    else if (cell.Value.IsDateTime) target.SetValue(cell.Value.GetDateTime());
                    else if (!cell.Value.IsBlank) target.SetValueAsText(cell.GetString());
                    var style = cell.Style;
                    if (style.Font.Bold) target.SetIsBold(true);
                    if (style.Font.Italic) target.SetIsItalic(true);
                    if (style.Font.FontColor.ColorType == XLColorType.Color) target.SetForeColor(new ThemableColor(ToColor(style.Font.FontColor)));
                    if (style.Fill.PatternType == XLFillPatternValues.Solid && style.Fill.BackgroundColor.ColorType == XLColorType.Color)
                        target.SetFill(new PatternFill(PatternType.Solid, ToColor(style.Fill.BackgroundColor), Colors.Transparent));
                    // Only the left border is read, and it is set as one thin outline on all four
                    // sides; Telerik's provider keeps each side with its own style.
                    if (style.Border.LeftBorder != XLBorderStyleValues.None && style.Border.LeftBorderColor.ColorType == XLColorType.Color)
                        target.SetBorders(CellBorders.CreateOutline(new CellBorder(CellBorderStyle.Thin, new ThemableColor(ToColor(style.Border.LeftBorderColor)))));
                }
                foreach (var column in ws.ColumnsUsed())
                    sheet.Columns[column.ColumnNumber() - 1].SetWidth(new ColumnWidth(column.Width * 7, true));
            }
            foreach (var name in xl.DefinedNames)
                workbook.Names.Add(name.Name, "=" + name.RefersTo, default, name.Comment, name.Visible);
            if (workbook.Worksheets.Count == 0) workbook.Worksheets.Add();
            return workbook;
        }

        public override void Export(Workbook workbook, Stream output)
        {
            using var xl = new XLWorkbook();
            foreach (var sheet in workbook.Worksheets)
            {
                var ws = xl.Worksheets.Add(sheet.Name);
                foreach (var (index, data) in sheet.UsedCells)
                {
                    var cell = ws.Cell(index.RowIndex + 1, index.ColumnIndex + 1);
                    var raw = data.Value.RawValue;
                    switch (data.Value.ValueType)
                    {
                        case CellValueType.Formula: cell.FormulaA1 = raw.TrimStart('='); break;
                        case CellValueType.Number when double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var n): cell.Value = n; break;
                        case CellValueType.Number when double.TryParse(raw, NumberStyles.Float, CultureInfo.CurrentCulture, out var m): cell.Value = m; break;
                        case CellValueType.Boolean: cell.Value = raw == "TRUE"; break;
                        case CellValueType.Empty: break;
                        default: cell.Value = raw; break;
                    }
                    if (data.IsBold) cell.Style.Font.Bold = true;
                    if (data.IsItalic) cell.Style.Font.Italic = true;
                    if (data.ForeColor != null) cell.Style.Font.FontColor = ToXl(data.ForeColor.LocalValue);
                    if (data.Fill is PatternFill { PatternType: PatternType.Solid } fill)
                    {
                        cell.Style.Fill.PatternType = XLFillPatternValues.Solid;
                        cell.Style.Fill.BackgroundColor = ToXl(fill.PatternColor.LocalValue);
                    }
                    if (data.Borders?.Left is { Style: not CellBorderStyle.None } border)
                    {
                        cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                        cell.Style.Border.OutsideBorderColor = ToXl(border.Color.LocalValue);
                    }
                }
                foreach (var (column, width) in sheet.ColumnWidths)
                    ws.Column(column + 1).Width = width / 7;
            }
            if (xl.Worksheets.Count == 0) xl.Worksheets.Add("Sheet1");
            foreach (var name in workbook.Names)
                xl.DefinedNames.Add(name.Name, name.RefersTo.TrimStart('=')).Comment = name.Comment;
            xl.SaveAs(output);
        }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.Pdf
{
    using Telerik.Windows.Documents.Spreadsheet.FormatProviders;

    /// <summary>
    /// Only ActiveSheet exists here; Telerik's ExportWhat also offers EntireWorkbook and Selection.
    /// </summary>
    public enum ExportWhat { ActiveSheet }

    /// <summary>What to print; the spreadsheet prints the sheet as shown.</summary>
    public class PrintWhatSettings
    {
        /// <summary>
        /// Both arguments are ignored here, while Telerik's PrintWhatSettings keeps them; Export
        /// below never reads any settings and prints every worksheet.
        /// </summary>
        public PrintWhatSettings(ExportWhat exportWhat, bool ignorePrintArea)
        {
        }
    }

    /// <summary>Writes the worksheets as PDF pages: each sheet's used cells as a grid of texts with their fills and fonts.</summary>
    public class PdfFormatProvider : BinaryWorkbookFormatProviderBase
    {
        public override Workbook Import(Stream input) => throw new NotSupportedException("A workbook cannot be read from PDF.");

        internal static void InitFonts() => PdfText.Init();

        public override void Export(Workbook workbook, Stream output)
        {
            PdfText.Init();
            using var pdf = new PdfDocument();
            foreach (var sheet in workbook.Worksheets)
            {
                var cells = sheet.UsedCells.ToList();
                var page = pdf.AddPage();
                var g = XGraphics.FromPdfPage(page);
                if (cells.Count == 0) continue;
                var maxCol = cells.Max(c => c.Key.ColumnIndex);
                double ColumnWidth(int c) => sheet.ColumnWidths.TryGetValue(c, out var w) ? w * 0.75 : 64 * 0.75;
                double Left(int c) => 30 + Enumerable.Range(0, c).Sum(ColumnWidth);
                const double rowHeight = 15;
                var top = 30.0;
                var rowsPerPage = (int)((page.Height.Point - 60) / rowHeight);
                foreach (var group in cells.GroupBy(c => c.Key.RowIndex / rowsPerPage).OrderBy(g => g.Key))
                {
                    if (group.Key > 0)
                    {
                        page = pdf.AddPage();
                        g.Dispose();
                        g = XGraphics.FromPdfPage(page);
                    }
                    foreach (var (index, data) in group)
                    {
                        var rect = new XRect(Left(index.ColumnIndex), top + index.RowIndex % rowsPerPage * rowHeight, ColumnWidth(index.ColumnIndex), rowHeight);
                        if (data.Fill is PatternFill { PatternType: PatternType.Solid } fill)
                        {
                            var c = fill.PatternColor.LocalValue;
                            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(c.A, c.R, c.G, c.B)), rect);
                        }
                        if (data.Borders?.Left is { Style: not CellBorderStyle.None } border)
                        {
                            var c = border.Color.LocalValue;
                            g.DrawRectangle(new XPen(XColor.FromArgb(c.A, c.R, c.G, c.B), 0.5), rect);
                        }
                        var fc = data.ForeColor?.LocalValue ?? Colors.Black;
                        var font = new XFont(PdfText.Family, 9, (data.IsBold ? XFontStyleEx.Bold : 0) | (data.IsItalic ? XFontStyleEx.Italic : 0));
                        // The raw value is drawn, so a formula cell shows its formula text and a
                        // date shows its serial number, whereas Telerik's export draws the
                        // computed, formatted value.
                        g.DrawString(data.Value.RawValue, font, new XSolidBrush(XColor.FromArgb(fc.A, fc.R, fc.G, fc.B)), new XRect(rect.X + 2, rect.Y, rect.Width - 4, rect.Height), XStringFormats.CenterLeft);
                    }
                }
                g.Dispose();
            }
            if (pdf.PageCount == 0) pdf.AddPage();
            pdf.Save(output, false);
        }
    }

    static class PdfText
    {
        public const string Family = "Arial";

        public static void Init()
        {
            if (OperatingSystem.IsWindows()) PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
    }
}

namespace Telerik.Windows.Documents.Model
{
    /// <summary>A flow document (paragraphs of runs) shown and edited by RadRichTextBox.</summary>
    public class RadDocument
    {
        /// <summary>
        /// This RadDocument wraps a WPF FlowDocument, while Telerik's RadDocument has its own
        /// section, paragraph and span model and no FlowDocument property.
        /// </summary>
        public RadDocument() : this(new System.Windows.Documents.FlowDocument()) { }
        public RadDocument(System.Windows.Documents.FlowDocument flowDocument) => FlowDocument = flowDocument;

        public System.Windows.Documents.FlowDocument FlowDocument { get; }

        /// <summary>The paragraphs as (runs of (text, bold, italic)).</summary>
        internal IEnumerable<IEnumerable<(string text, bool bold, bool italic)>> Paragraphs =>
            FlowDocument.Blocks.OfType<System.Windows.Documents.Paragraph>().Select(p => p.Inlines.OfType<System.Windows.Documents.Run>().Select(r => (r.Text, r.FontWeight >= FontWeights.Bold, r.FontStyle == FontStyles.Italic)));
    }
}

namespace Telerik.Windows.Documents.FormatProviders.OpenXml.Docx
{
    using DocumentFormat.OpenXml.Packaging;

    /// <summary>Reads and writes .docx paragraphs with their runs' text, bold and italic.</summary>
    public class DocxFormatProvider
    {
        public RadDocument Import(byte[] input)
        {
            using var s = new MemoryStream(input);
            return Import(s);
        }

        public RadDocument Import(Stream input)
        {
            var copy = new MemoryStream();
            input.CopyTo(copy);
            copy.Position = 0;
            using var doc = WordprocessingDocument.Open(copy, false);
            var flow = new System.Windows.Documents.FlowDocument();
            // Descendants also reaches paragraphs inside tables, so table content comes back as
            // plain paragraphs in document order; Telerik's provider keeps tables, styles and
            // images.
            foreach (var p in doc.MainDocumentPart?.Document?.Body?.Descendants<W.Paragraph>() ?? Enumerable.Empty<W.Paragraph>())
            {
                var para = new System.Windows.Documents.Paragraph();
                foreach (var r in p.Descendants<W.Run>())
                {
                    var run = new System.Windows.Documents.Run(string.Concat(r.Descendants<W.Text>().Select(t => t.Text)));
                    if (r.RunProperties?.Bold != null && r.RunProperties.Bold.Val?.Value != false) run.FontWeight = FontWeights.Bold;
                    if (r.RunProperties?.Italic != null && r.RunProperties.Italic.Val?.Value != false) run.FontStyle = FontStyles.Italic;
                    para.Inlines.Add(run);
                }
                flow.Blocks.Add(para);
            }
            return new RadDocument(flow);
        }

        public byte[] Export(RadDocument document)
        {
            using var s = new MemoryStream();
            Export(document, s);
            return s.ToArray();
        }

        public void Export(RadDocument document, Stream output)
        {
            using var ms = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                var body = new W.Body();
                foreach (var paragraph in document.Paragraphs)
                {
                    var p = new W.Paragraph();
                    foreach (var (text, bold, italic) in paragraph)
                    {
                        var props = new W.RunProperties();
                        if (bold) props.Append(new W.Bold());
                        if (italic) props.Append(new W.Italic());
                        p.Append(new W.Run(props, new W.Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
                    }
                    body.Append(p);
                }
                main.Document = new W.Document(body);
                main.Document.Save();
            }
            ms.Position = 0;
            ms.CopyTo(output);
        }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Pdf
{
    /// <summary>Writes a flow document's paragraphs to PDF pages, wrapped to the page width.</summary>
    public class PdfFormatProvider
    {
        public byte[] Export(RadDocument document)
        {
            using var s = new MemoryStream();
            Export(document, s);
            return s.ToArray();
        }

        public void Export(RadDocument document, Stream output)
        {
            Telerik.Windows.Documents.Spreadsheet.FormatProviders.Pdf.PdfFormatProvider.InitFonts();
            using var pdf = new PdfDocument();
            var page = pdf.AddPage();
            var g = XGraphics.FromPdfPage(page);
            const double margin = 50, lineHeight = 14;
            var y = margin;
            foreach (var paragraph in document.Paragraphs)
            {
                var x = margin;
                foreach (var (text, bold, italic) in paragraph)
                {
                    var font = new XFont("Arial", 11, (bold ? XFontStyleEx.Bold : 0) | (italic ? XFontStyleEx.Italic : 0));
                    foreach (var word in (text ?? "").Split(' '))
                    {
                        var w = g.MeasureString(word + " ", font).Width;
                        if (x + w > page.Width.Point - margin && x > margin)
                        {
                            x = margin;
                            y += lineHeight;
                        }
                        if (y > page.Height.Point - margin)
                        {
                            g.Dispose();
                            page = pdf.AddPage();
                            g = XGraphics.FromPdfPage(page);
                            y = margin;
                        }
                        g.DrawString(word, font, XBrushes.Black, x, y);
                        x += w;
                    }
                }
                y += lineHeight * 1.3;
            }
            g.Dispose();
            pdf.Save(output, false);
        }
    }
}
