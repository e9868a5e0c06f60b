// Part of the Telerik.Reporting stand-in: writes lines of text onto A4 pages of a PDF (PdfSharpCore does the PDF
// work), wrapping long lines and starting a new page when one is full.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Telerik.Reporting.Processing;

internal static class PdfText
{
    private const double Margin = 40;
    private const double LineHeight = 14;

    public static byte[] Write(IEnumerable<string> lines)
    {
        using var document = new PdfDocument();
        var font = new XFont("DejaVu Sans", 10, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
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
