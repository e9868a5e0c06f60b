// Stand-in for Telerik.Reporting.Processing.ReportProcessor: renders a report definition (.trdx XML) into a PDF in its
// plainest form. The text boxes of each section become lines of text (boxes at one height form one line, left to
// right); the detail section repeats once per row of the report's SQL data source (Npgsql), or once without one.
// Values starting with "=" are expressions, and "{...}" inside text embeds one: Fields.Name (or Fields.[Name]) gives
// the current row's value, Now() the current time, a quoted string itself; anything else is printed as written.
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Npgsql;

namespace Telerik.Reporting.Processing;

public class ReportProcessor
{
    private static readonly string[] SectionOrder =
        ["PageHeaderSection", "ReportHeaderSection", "DetailSection", "ReportFooterSection", "PageFooterSection"];

    public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo)
    {
        var errors = new List<Exception>();
        var lines = new List<string>();
        try
        {
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"Rendering format \"{format}\" is not supported");
            if (reportSource is not XmlReportSource xmlSource)
                throw new NotSupportedException("Only XmlReportSource is supported");

            var report = XDocument.Parse(xmlSource.Xml).Root!;
            var rows = ReadDataSource(report, errors);
            var sections = report.Elements().Where(e => e.Name.LocalName == "Items").Elements().ToList();
            foreach (var sectionName in SectionOrder)
            foreach (var section in sections.Where(s => s.Name.LocalName == sectionName))
                if (sectionName == "DetailSection" && rows != null)
                    foreach (var row in rows)
                        lines.AddRange(RenderSection(section, row));
                else
                    lines.AddRange(RenderSection(section, null));
        }
        catch (Exception e)
        {
            errors.Add(e);
            return new RenderingResult([], errors.ToArray());
        }

        return new RenderingResult(PdfText.Write(lines), errors.ToArray());
    }

    /// <summary>
    /// The rows of the report's data source (DataSourceName), or null when the report names none.
    /// </summary>
    private static List<DataRow> ReadDataSource(XElement report, List<Exception> errors)
    {
        var name = (string)report.Attribute("DataSourceName");
        if (string.IsNullOrEmpty(name))
            return null;

        var source = report.Elements().Where(e => e.Name.LocalName == "DataSources").Elements()
            .FirstOrDefault(e => (string)e.Attribute("Name") == name);
        if (source == null || source.Name.LocalName != "SqlDataSource")
        {
            errors.Add(new InvalidOperationException($"Data source \"{name}\" is not an SqlDataSource of the report"));
            return [];
        }

        var provider = (string)source.Attribute("ProviderName");
        if (!string.IsNullOrEmpty(provider) && provider != "Npgsql")
        {
            errors.Add(new NotSupportedException($"Data provider \"{provider}\" is not supported"));
            return [];
        }

        try
        {
            using var connection = new NpgsqlConnection((string)source.Attribute("ConnectionString"));
            connection.Open();
            using var command = new NpgsqlCommand((string)source.Attribute("SelectCommand"), connection);
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
                table.Load(reader);
            return table.Rows.Cast<DataRow>().ToList();
        }
        catch (Exception e)
        {
            errors.Add(e);
            return [];
        }
    }

    private static IEnumerable<string> RenderSection(XElement section, DataRow row)
    {
        var boxes = section.Descendants()
            .Where(e => e.Name.LocalName is "TextBox" or "HtmlTextBox")
            .Select(e => (Top: Length(e, "Top"), Left: Length(e, "Left"), Text: Evaluate(e, row)));
        return boxes.GroupBy(b => b.Top).OrderBy(g => g.Key)
            .Select(g => string.Join("   ", g.OrderBy(b => b.Left).Select(b => b.Text)));
    }

    private static string Evaluate(XElement textBox, DataRow row)
    {
        var value = (string)textBox.Attribute("Value") ?? string.Empty;
        var text = value.StartsWith('=')
            ? EvaluateExpression(value[1..], row)
            : Regex.Replace(value, @"\{([^{}]*)\}", m => EvaluateExpression(m.Groups[1].Value, row));
        return textBox.Name.LocalName == "HtmlTextBox" ? Regex.Replace(text, "<[^>]*>", string.Empty) : text;
    }

    private static string EvaluateExpression(string expression, DataRow row)
    {
        expression = expression.Trim();
        var field = Regex.Match(expression, @"^Fields\.(?:\[(.+)\]|(\w+))$");
        if (field.Success)
        {
            var name = field.Groups[1].Success ? field.Groups[1].Value : field.Groups[2].Value;
            if (row == null || !row.Table.Columns.Contains(name))
                return string.Empty;
            return Convert.ToString(row[name], CultureInfo.CurrentCulture);
        }

        if (expression == "Now()")
            return DateTime.Now.ToString(CultureInfo.CurrentCulture);
        if (expression.Length >= 2 && expression[0] is '"' or '\'' && expression[^1] == expression[0])
            return expression[1..^1];
        return expression;
    }

    /// <summary>
    /// A position such as "0.5in", "1.2cm", "10mm" or "12pt", in inches; 0 when absent.
    /// </summary>
    private static double Length(XElement element, string attribute)
    {
        var match = Regex.Match((string)element.Attribute(attribute) ?? string.Empty, @"^\s*([-0-9.]+)\s*(in|cm|mm|pt|px)?\s*$");
        if (!match.Success || !double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return 0;
        return match.Groups[2].Value switch
        {
            "cm" => value / 2.54,
            "mm" => value / 25.4,
            "pt" => value / 72,
            "px" => value / 96,
            _ => value
        };
    }
}
