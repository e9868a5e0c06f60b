// Stand-in for Telerik Reporting: the report model read from a .trdx definition (ReportXmlSerializer),
// report sources, SQL data sources reached through provider factories registered by name, and
// ReportProcessor, which runs a report's data source with the source's parameters and renders the
// rows as PDF, CSV or an image-free HTML table.
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Telerik.Reporting.Processing.Data;

namespace Telerik.Reporting.Processing.Data
{
    /// <summary>Provider names a report's SqlDataSource may use, mapped to their ADO.NET factories.</summary>
    public static class DbProviderFactories
    {
        static readonly Dictionary<string, string> Factories = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers a provider by the assembly-qualified name of its factory type (with a static Instance field).</summary>
        public static void RegisterFactory(string providerInvariantName, string factoryTypeAssemblyQualifiedName) => Factories[providerInvariantName] = factoryTypeAssemblyQualifiedName;

        public static DbProviderFactory GetFactory(string providerInvariantName)
        {
            if (!Factories.TryGetValue(providerInvariantName ?? "", out var typeName))
                return System.Data.Common.DbProviderFactories.GetFactory(providerInvariantName);
            var type = Type.GetType(typeName, false) ?? Type.GetType(typeName.Split(',')[0] + ", " + typeName.Split(',')[1].Trim(), true);
            return (DbProviderFactory)(type.GetField("Instance")?.GetValue(null) ?? throw new InvalidOperationException($"{typeName} has no Instance field."));
        }
    }
}

namespace Telerik.Reporting
{
    public class Parameter
    {
        public Parameter() { }
        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
        public void AddRange(IEnumerable<Parameter> parameters)
        {
            foreach (var p in parameters.ToList()) Add(p);
        }

        public Parameter this[string name] => this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public abstract class ReportSource
    {
        public ParameterCollection Parameters { get; } = new();
    }

    /// <summary>A report given by the path (or URI) of its definition file.</summary>
    public class UriReportSource : ReportSource
    {
        public string Uri { get; set; }
    }

    public class InstanceReportSource : ReportSource
    {
        public IReportDocument ReportDocument { get; set; }
    }

    public interface IReportDocument
    {
        string Name { get; }
    }

    public interface IAction { }

    public class NavigateToReportAction : IAction
    {
        public ReportSource ReportSource { get; set; }
    }

    public class ReportItemCollection : Collection<ReportItemBase> { }

    public abstract class ReportItemBase
    {
        public string Name { get; set; }
        public ReportItemCollection Items { get; } = new();
        public IAction Action { get; set; }
    }

    public class ReportItem : ReportItemBase { }

    public class TextBox : ReportItem
    {
        public string Value { get; set; }
    }

    /// <summary>An item that shows rows of a data source (table, list, graph, crosstab).</summary>
    public class DataItem : ReportItem
    {
        public object DataSource { get; set; }
    }

    public class Table : DataItem { }
    public class Graph : DataItem { }

    public class SubReport : ReportItem
    {
        public ReportSource ReportSource { get; set; }
    }

    public class ReportSection : ReportItemBase { }

    public class SqlDataSourceParameter
    {
        public string Name { get; set; }
        public DbType DbType { get; set; } = DbType.String;
        /// <summary>A value or an expression "= Parameters.Name.Value".</summary>
        public object Value { get; set; }
    }

    public class SqlDataSource
    {
        public string Name { get; set; }
        public string ProviderName { get; set; }
        public string ConnectionString { get; set; }
        public string SelectCommand { get; set; }
        public List<SqlDataSourceParameter> Parameters { get; } = new();
    }

    public class AvailableValues
    {
        public object DataSource { get; set; }
        public string ValueMember { get; set; }
        public string DisplayMember { get; set; }
    }

    public class ReportParameter
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }
        public bool Visible { get; set; }
        public AvailableValues AvailableValues { get; } = new();
    }

    public class Report : ReportItemBase, IReportDocument
    {
        public object DataSource { get; set; }
        public List<ReportParameter> ReportParameters { get; } = new();
        public List<SqlDataSource> DataSources { get; } = new();
        public string Title { get; set; }
    }
}

namespace Telerik.Reporting.XmlSerialization
{
    /// <summary>Reads a .trdx definition: data sources, parameters and the item tree (tables, sub-reports, actions).</summary>
    public class ReportXmlSerializer
    {
        public object Deserialize(string path)
        {
            using var reader = XmlReader.Create(path);
            return Deserialize(reader);
        }

        public object Deserialize(Stream stream)
        {
            using var reader = XmlReader.Create(stream);
            return Deserialize(reader);
        }

        public object Deserialize(XmlReader reader)
        {
            var root = XDocument.Load(reader).Root ?? throw new XmlException("The report definition is empty.");
            var report = new Report { Name = (string)root.Attribute("Name"), Title = (string)root.Attribute("Title") };
            var sources = root.Descendants().Where(e => e.Name.LocalName == "SqlDataSource").Select(ReadSqlDataSource).ToList();
            report.DataSources.AddRange(sources);
            object Source(string name) => string.IsNullOrEmpty(name) ? null : sources.FirstOrDefault(s => s.Name == name);
            report.DataSource = Source((string)root.Attribute("DataSource")) ?? (sources.Count == 1 ? sources[0] : null);
            foreach (var p in root.Descendants().Where(e => e.Name.LocalName == "ReportParameter"))
            {
                var parameter = new ReportParameter { Name = (string)p.Attribute("Name"), Text = (string)p.Attribute("Text"), Value = (string)p.Attribute("Value") ?? p.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Value, Visible = (string)p.Attribute("Visible") == "True" };
                if (p.Elements().FirstOrDefault(x => x.Name.LocalName == "AvailableValues") is { } av)
                {
                    parameter.AvailableValues.DataSource = Source((string)av.Attribute("DataSource"));
                    parameter.AvailableValues.ValueMember = (string)av.Attribute("ValueMember");
                    parameter.AvailableValues.DisplayMember = (string)av.Attribute("DisplayMember");
                }
                report.ReportParameters.Add(parameter);
            }
            if (root.Elements().FirstOrDefault(e => e.Name.LocalName == "Items") is { } items)
                foreach (var item in items.Elements()) ReadItem(item, report, Source);
            return report;
        }

        static SqlDataSource ReadSqlDataSource(XElement e)
        {
            var s = new SqlDataSource
            {
                Name = (string)e.Attribute("Name"),
                ProviderName = (string)e.Attribute("ProviderName"),
                ConnectionString = (string)e.Attribute("ConnectionString"),
                SelectCommand = (string)e.Attribute("SelectCommand") ?? e.Elements().FirstOrDefault(x => x.Name.LocalName == "SelectCommand")?.Value,
            };
            foreach (var p in e.Descendants().Where(x => x.Name.LocalName == "SqlDataSourceParameter"))
                s.Parameters.Add(new SqlDataSourceParameter
                {
                    Name = (string)p.Attribute("Name"),
                    DbType = Enum.TryParse<DbType>((string)p.Attribute("DbType"), out var t) ? t : DbType.String,
                    Value = (string)p.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Elements().FirstOrDefault()?.Value ?? (string)p.Attribute("Value"),
                });
            return s;
        }

        static void ReadItem(XElement e, ReportItemBase parent, Func<string, object> source)
        {
            ReportItemBase item = e.Name.LocalName switch
            {
                "SubReport" => new SubReport { ReportSource = ReadReportSource(e) },
                "Table" or "Crosstab" or "List" => new Table { DataSource = source((string)e.Attribute("DataSource")) },
                "Graph" => new Graph { DataSource = source((string)e.Attribute("DataSource")) },
                "TextBox" => new TextBox { Value = (string)e.Attribute("Value") },
                var n when n.EndsWith("Section", StringComparison.Ordinal) => new ReportSection(),
                _ => new ReportItem(),
            };
            item.Name = (string)e.Attribute("Name");
            if (e.Elements().FirstOrDefault(x => x.Name.LocalName == "Action")?.Elements().FirstOrDefault(x => x.Name.LocalName == "NavigateToReportAction") is { } nav)
                item.Action = new NavigateToReportAction { ReportSource = ReadReportSource(nav) };
            parent.Items.Add(item);
            foreach (var child in e.Elements().Where(x => x.Name.LocalName is "Items" or "ReportItems").SelectMany(x => x.Elements()))
                ReadItem(child, item, source);
        }

        static ReportSource ReadReportSource(XElement e)
        {
            var uri = e.Descendants().FirstOrDefault(x => x.Name.LocalName == "UriReportSource");
            if (uri == null) return null;
            var source = new UriReportSource { Uri = (string)uri.Attribute("Uri") };
            foreach (var p in uri.Descendants().Where(x => x.Name.LocalName == "Parameter"))
                source.Parameters.Add(new Parameter((string)p.Attribute("Name"), (string)p.Elements().FirstOrDefault()?.Value ?? (string)p.Attribute("Value")));
            return source;
        }
    }
}

namespace Telerik.Reporting.Processing
{
    using Telerik.Reporting.XmlSerialization;

    public class RenderingError
    {
        public RenderingError(string message) => Message = message;
        public string Message { get; }
    }

    public class RenderingResult
    {
        public byte[] DocumentBytes { get; init; } = Array.Empty<byte>();
        public string DocumentName { get; init; }
        public string Extension { get; init; }
        public string MimeType { get; init; }
        public Exception[] Errors { get; init; } = Array.Empty<Exception>();
        public bool HasErrors => Errors.Length > 0;
    }

    /// <summary>Runs a report's data and renders it: "PDF", "CSV" or "HTML".</summary>
    public class ReportProcessor
    {
        public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo)
        {
            try
            {
                var report = Resolve(reportSource);
                var table = GetData(report, reportSource);
                var name = string.IsNullOrEmpty(report.Name) ? "Report" : report.Name;
                return (format ?? "PDF").ToUpperInvariant() switch
                {
                    "CSV" => new RenderingResult { DocumentBytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(ToCsv(table))).ToArray(), DocumentName = name, Extension = "csv", MimeType = "text/csv" },
                    "HTML" or "MHTML" => new RenderingResult { DocumentBytes = Encoding.UTF8.GetBytes(ToHtml(report, table)), DocumentName = name, Extension = "html", MimeType = "text/html" },
                    _ => new RenderingResult { DocumentBytes = ToPdf(report, table), DocumentName = name, Extension = "pdf", MimeType = "application/pdf" },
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
            null => throw new ArgumentNullException(nameof(source)),
            _ => throw new NotSupportedException($"{source.GetType().Name} is not supported."),
        };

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

        static byte[] ToPdf(Report report, DataTable t)
        {
            if (OperatingSystem.IsWindows()) PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            using var pdf = new PdfDocument();
            PdfPage page = null;
            XGraphics g = null;
            const double margin = 30, rowHeight = 14;
            var y = 0.0;
            var columns = Math.Max(1, t.Columns.Count);
            var font = new XFont("Arial", 8);
            var bold = new XFont("Arial", 8, XFontStyleEx.Bold);
            void NewPage()
            {
                g?.Dispose();
                page = pdf.AddPage();
                page.Orientation = columns > 6 ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                g = XGraphics.FromPdfPage(page);
                y = margin;
                if (pdf.PageCount == 1)
                {
                    g.DrawString(report.Title ?? report.Name ?? "", new XFont("Arial", 14, XFontStyleEx.Bold), XBrushes.Black, margin, y + 12);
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
                Row(r.ItemArray.Select(Cell), font);
            }
            g.Dispose();
            using var ms = new MemoryStream();
            pdf.Save(ms, false);
            return ms.ToArray();
        }
    }
}
