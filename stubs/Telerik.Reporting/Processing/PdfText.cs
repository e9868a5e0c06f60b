// Part of the Telerik.Reporting stand-in: writes lines of text onto A4 pages of a PDF, wrapping long lines, or the rows
// of a table as a grid under a title; a new page starts when one is full. PdfSharpCore does the PDF work, with a
// TrueType font it finds on the machine (Arial on Windows, DejaVu Sans elsewhere).
using System.Data;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Telerik.Reporting.Processing;

internal static class PdfText
{
    private const double Margin = 40;
    private const double LineHeight = 14;
    private static readonly string FontFamily = OperatingSystem.IsWindows() ? "Arial" : "DejaVu Sans";
    private static readonly XPdfFontOptions Unicode = new(PdfFontEncoding.Unicode);

    public static byte[] Write(IEnumerable<string> lines)
    {
        using var document = new PdfDocument();
        var font = new XFont(FontFamily, 10, XFontStyle.Regular, Unicode);
        XGraphics graphics = null;
        double y = 0, width = 0, bottom = 0;

        void NewPage()
        {
            graphics?.Dispose();
            var page = document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            graphics = XGraphics.FromPdfPage(page);
            width = page.Width.Point - 2 * Margin;
            bottom = page.Height.Point - Margin;
            y = Margin;
        }

        NewPage();
        foreach (var line in lines)
        foreach (var part in Wrap(graphics, font, line, width))
        {
            if (y + LineHeight > bottom)
                NewPage();
            graphics.DrawString(part, font, XBrushes.Black, new XRect(Margin, y, width, LineHeight), XStringFormats.TopLeft);
            y += LineHeight;
        }
        graphics.Dispose();

        using var stream = new MemoryStream();
        document.Save(stream, false);
        return stream.ToArray();
    }

    public static byte[] WriteTable(string title, DataTable t, Func<object, string> cell)
    {
        using var pdf = new PdfDocument();
        PdfPage page = null;
        XGraphics g = null;
        const double margin = 30, rowHeight = 14;
        var y = 0.0;
        var columns = Math.Max(1, t.Columns.Count);
        var font = new XFont(FontFamily, 8, XFontStyle.Regular, Unicode);
        var bold = new XFont(FontFamily, 8, XFontStyle.Bold, Unicode);
        void NewPage()
        {
            g?.Dispose();
            page = pdf.AddPage();
            page.Orientation = columns > 6 ? PdfSharpCore.PageOrientation.Landscape : PdfSharpCore.PageOrientation.Portrait;
            g = XGraphics.FromPdfPage(page);
            y = margin;
            if (pdf.PageCount == 1)
            {
                g.DrawString(title, new XFont(FontFamily, 14, XFontStyle.Bold, Unicode), XBrushes.Black, margin, y + 12);
                y += 26;
            }
            Row(t.Columns.Cast<DataColumn>().Select(c => c.ColumnName), bold);
        }
        void Row(IEnumerable<string> cells, XFont f)
        {
            var width = (page.Width.Point - 2 * margin) / columns;
            var x = margin;
            foreach (var c in cells)
            {
                g.DrawRectangle(XPens.Gray, x, y, width, rowHeight);
                g.DrawString(c, f, XBrushes.Black, new XRect(x + 2, y, width - 4, rowHeight), XStringFormats.CenterLeft);
                x += width;
            }
            y += rowHeight;
        }
        NewPage();
        foreach (DataRow r in t.Rows)
        {
            if (y + rowHeight > page.Height.Point - margin) NewPage();
            Row(r.ItemArray.Select(cell), font);
        }
        g.Dispose();
        using var ms = new MemoryStream();
        pdf.Save(ms, false);
        return ms.ToArray();
    }

    private static IEnumerable<string> Wrap(XGraphics graphics, XFont font, string line, double width)
    {
        var current = string.Empty;
        foreach (var word in line.Split(' '))
        {
            var candidate = current.Length == 0 ? word : current + " " + word;
            if (current.Length > 0 && graphics.MeasureString(candidate, font).Width > width)
            {
                yield return current;
                current = word;
            }
            else
                current = candidate;
        }
        yield return current;
    }
}
