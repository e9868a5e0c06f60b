using Xunit;
using OfficeOpenXml;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Excel templates for the report generator's tests: cells with directive comments and formulas, and the
/// workbook a run wrote for a template.
/// </summary>
internal static class ReportTemplates
{
    public static readonly string TemplatesPath = Path.Combine(AppContext.BaseDirectory, "templates");
    public static readonly string ReportsPath = Path.Combine(AppContext.BaseDirectory, "reports");

    public static string Date(DateTime time) => time.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    public static void Write(string path, IEnumerable<(string Cell, string Comment)> comments,
        IEnumerable<(string Cell, string Formula)> formulas = null)
    {
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Отчёт");
        foreach (var (cell, comment) in comments)
            sheet.Comments.Add(sheet.Cells[cell], comment, "tests");
        foreach (var (cell, formula) in formulas ?? [])
            sheet.Cells[cell].Formula = formula;
        package.SaveAs(new FileInfo(path));
    }

    /// <summary>
    /// The first sheet of the latest report written for the template name.
    /// </summary>
    public static ExcelWorksheet LatestReport(string templateName)
    {
        var path = Directory.GetFiles(ReportsPath, templateName + "__*.xlsx").Max();
        Assert.NotNull(path);
        return new ExcelPackage(new FileInfo(path)).Workbook.Worksheets.First();
    }
}
