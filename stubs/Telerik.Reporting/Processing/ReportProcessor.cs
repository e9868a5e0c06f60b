// Stand-in for Telerik.Reporting.Processing.ReportProcessor, in its plainest form.
// A definition given as XML (XmlReportSource) rendered to PDF: the text boxes of each section become lines of text
// (boxes at one height form one line, left to right); the detail section repeats once per row of the report's SQL
// data source (Npgsql), or once without one. Values starting with "=" are expressions, and "{...}" inside text
// embeds one: Fields.Name (or Fields.[Name]) gives the current row's value, Now() the current time, a quoted string
// itself; anything else is printed as written.
// Any other source or format: the report's data source runs with the source's parameter values (provider from
// Telerik.Reporting.Processing.Data.DbProviderFactories) and its rows are rendered as a PDF table, CSV or HTML table.
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Npgsql;
using Telerik.Reporting.XmlSerialization;

namespace Telerik.Reporting.Processing;

public class ReportProcessor
{
    private static readonly string[] SectionOrder =
        ["PageHeaderSection", "ReportHeaderSection", "DetailSection", "ReportFooterSection", "PageFooterSection"];

    /// <summary>
    /// deviceInfo is never read here, whereas Telerik hands it to the rendering extension as the
    /// settings for that format.
    /// </summary>
    public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo)
    {
        if (reportSource is XmlReportSource xmlSource && string.Equals(format ?? "PDF", "PDF", StringComparison.OrdinalIgnoreCase))
            return RenderTextBoxes(xmlSource);

        try
        {
            var report = Resolve(reportSource);
            var table = GetData(report, reportSource);
            var name = string.IsNullOrEmpty(report.Name) ? "Report" : report.Name;
            // This stub does not lay out the report's items for other sources or formats. It runs
            // one data source and writes its rows as a plain PDF table, CSV or HTML table, and any
            // format name other than CSV, HTML or MHTML gives PDF. Telerik renders the designed
            // layout in the format asked for.
            return (format ?? "PDF").ToUpperInvariant() switch
            {
                "CSV" => new RenderingResult { DocumentBytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(ToCsv(table))).ToArray(), DocumentName = name, Extension = "csv" },
                "HTML" or "MHTML" => new RenderingResult { DocumentBytes = Encoding.UTF8.GetBytes(ToHtml(report, table)), DocumentName = name, Extension = "html" },
                _ => new RenderingResult { DocumentBytes = PdfText.WriteTable(report.Title ?? report.Name ?? "", table, Cell), DocumentName = name, Extension = "pdf" },
            };
        }
        catch (Exception ex)
        {
            return new RenderingResult { Errors = new[] { ex } };
        }
    }

    /// <summary>The report a source names.</summary>
    public static Report Resolve(ReportSource source) => source switch
    {
        InstanceReportSource { ReportDocument: Report r } => r,
        UriReportSource { Uri: { } uri } => (Report)new ReportXmlSerializer().Deserialize(uri),
        XmlReportSource { Xml: { } xml } => (Report)new ReportXmlSerializer().Deserialize(XmlReader.Create(new StringReader(xml))),
        null => throw new ArgumentNullException(nameof(source)),
        _ => throw new NotSupportedException($"{source.GetType().Name} is not supported."),
    };

    private static RenderingResult RenderTextBoxes(XmlReportSource xmlSource)
    {
        var errors = new List<Exception>();
        var lines = new List<string>();
        string name;
        try
        {
            var report = XDocument.Parse(xmlSource.Xml).Root!;
            name = (string)report.Attribute("Name") ?? "Report";
            var rows = ReadDataSource(report, errors);
            var sections = report.Elements().Where(e => e.Name.LocalName == "Items").Elements().ToList();
            // The page header and footer come out once each, at the top and bottom of the text,
            // whereas Telerik repeats them on every page. Sections outside SectionOrder, such as
            // group sections, are not rendered at all.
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
            return new RenderingResult { Errors = errors.ToArray() };
        }

        return new RenderingResult { DocumentBytes = PdfText.Write(lines), DocumentName = name, Extension = "pdf", Errors = errors.ToArray() };
    }

    /// <summary>Runs the report's data source (or its first table's) with the source's parameter values.</summary>
    public static DataTable GetData(Report report, ReportSource source)
    {
        var table = new DataTable(report.Name);
        var data = report.DataSource as SqlDataSource
                   ?? Flatten(report).OfType<DataItem>().Select(d => d.DataSource).OfType<SqlDataSource>().FirstOrDefault();
        if (data?.SelectCommand == null) return table;
        var factory = Telerik.Reporting.Processing.Data.DbProviderFactories.GetFactory(data.ProviderName);
        using var connection = factory.CreateConnection();
        connection.ConnectionString = data.ConnectionString;
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = data.SelectCommand;
        foreach (var p in data.Parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = p.Name;
            parameter.DbType = p.DbType;
            parameter.Value = ParameterValue(p.Value, report, source) ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
        using var reader = command.ExecuteReader();
        table.Load(reader);
        return table;
    }

    static object ParameterValue(object value, Report report, ReportSource source)
    {
        if (value is not string s || !s.TrimStart().StartsWith("=", StringComparison.Ordinal)) return value;
        var expr = s.Trim().TrimStart('=').Trim();
        const string prefix = "Parameters.";
        if (!expr.StartsWith(prefix, StringComparison.Ordinal)) return value;
        var name = expr[prefix.Length..].Split('.')[0];
        return source?.Parameters[name]?.Value ?? report.ReportParameters.FirstOrDefault(p => p.Name == name)?.Value;
    }

    static IEnumerable<ReportItemBase> Flatten(ReportItemBase item) => item.Items.SelectMany(i => new[] { i }.Concat(Flatten(i)));

    static string Cell(object v) => v is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : v?.ToString() ?? "";

    static string ToCsv(DataTable t)
    {
        string Q(string s) => s.Contains(';') || s.Contains('"') || s.Contains('\n') ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(";", t.Columns.Cast<DataColumn>().Select(c => Q(c.ColumnName))));
        foreach (DataRow r in t.Rows) sb.AppendLine(string.Join(";", r.ItemArray.Select(v => Q(Cell(v)))));
        return sb.ToString();
    }

    static string ToHtml(Report report, DataTable t)
    {
        Func<string, string> e = System.Net.WebUtility.HtmlEncode;
        var sb = new StringBuilder($"<html><head><meta charset=\"utf-8\"><title>{e(report.Title ?? report.Name)}</title></head><body><h1>{e(report.Title ?? report.Name)}</h1><table border=\"1\"><tr>");
        foreach (DataColumn c in t.Columns) sb.Append($"<th>{e(c.ColumnName)}</th>");
        sb.Append("</tr>");
        foreach (DataRow r in t.Rows) sb.Append("<tr>" + string.Concat(r.ItemArray.Select(v => $"<td>{e(Cell(v))}</td>")) + "</tr>");
        return sb.Append("</table></body></html>").ToString();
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

        // Only Npgsql is served here, and the data source's parameters are never bound to the
        // command. Telerik uses any registered ADO.NET provider and passes the parameters.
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
        // HTML markup is stripped down to plain text here, while Telerik renders the formatting.
        return textBox.Name.LocalName == "HtmlTextBox" ? Regex.Replace(text, "<[^>]*>", string.Empty) : text;
    }

    /// <summary>
    /// Only field references, Now() and quoted literals are evaluated. Telerik's wider expression
    /// language (functions, operators, Parameters and so on) is not supported, so such text prints
    /// exactly as written.
    /// </summary>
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
