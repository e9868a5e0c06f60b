// Stand-in for Telerik Reporting: the report model read from a .trdx definition (ReportXmlSerializer),
// parameters, and SQL data sources reached through provider factories registered by name
// (Telerik.Reporting.Processing.Data.DbProviderFactories). The report sources are in ReportSource.cs,
// the rendering in Processing/.
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Xml.Linq;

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

        public void Add(string name, object value) => Add(new Parameter(name, value));

        public Parameter this[string name] => this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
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

    /// <summary>An item that shows rows of a data source (table, list, graph, crosstab).</summary>
    public class DataItem : ReportItem
    {
        public object DataSource { get; set; }
    }

    public class SubReport : ReportItem
    {
        public ReportSource ReportSource { get; set; }
    }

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
    }

    public class ReportParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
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

        public object Deserialize(XmlReader reader)
        {
            var root = XDocument.Load(reader).Root ?? throw new XmlException("The report definition is empty.");
            var report = new Report { Name = (string)root.Attribute("Name"), Title = (string)root.Attribute("Title") };
            var sources = root.Descendants().Where(e => e.Name.LocalName == "SqlDataSource").Select(ReadSqlDataSource).ToList();
            report.DataSources.AddRange(sources);
            object Source(string name) => string.IsNullOrEmpty(name) ? null : sources.FirstOrDefault(s => s.Name == name);
            // When the root names no data source and exactly one SqlDataSource is declared
            // anywhere in the definition, this stub binds the report to that one. Telerik leaves a
            // report without a data source unless the definition binds one.
            report.DataSource = Source((string)root.Attribute("DataSource")) ?? (sources.Count == 1 ? sources[0] : null);
            foreach (var p in root.Descendants().Where(e => e.Name.LocalName == "ReportParameter"))
            {
                var parameter = new ReportParameter { Name = (string)p.Attribute("Name"), Value = (string)p.Attribute("Value") ?? p.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Value };
                if (p.Elements().FirstOrDefault(x => x.Name.LocalName == "AvailableValues") is { } av)
                    parameter.AvailableValues.DataSource = Source((string)av.Attribute("DataSource"));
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
                    Value = p.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Elements().FirstOrDefault()?.Value ?? (string)p.Attribute("Value"),
                });
            return s;
        }

        static void ReadItem(XElement e, ReportItemBase parent, Func<string, object> source)
        {
            // Items other than sub-reports and data items become a bare ReportItem that keeps only
            // its name, action and children. Telerik deserializes each item into its own type with
            // all its properties.
            ReportItemBase item = e.Name.LocalName switch
            {
                "SubReport" => new SubReport { ReportSource = ReadReportSource(e) },
                "Table" or "Crosstab" or "List" or "Graph" => new DataItem { DataSource = source((string)e.Attribute("DataSource")) },
                _ => new ReportItem(),
            };
            item.Name = (string)e.Attribute("Name");
            if (e.Elements().FirstOrDefault(x => x.Name.LocalName == "Action")?.Elements().FirstOrDefault(x => x.Name.LocalName == "NavigateToReportAction") is { } nav)
                item.Action = new NavigateToReportAction { ReportSource = ReadReportSource(nav) };
            parent.Items.Add(item);
            foreach (var child in e.Elements().Where(x => x.Name.LocalName is "Items" or "ReportItems").SelectMany(x => x.Elements()))
                ReadItem(child, item, source);
        }

        /// <summary>
        /// Only a UriReportSource is read here, so any other kind of report source in the
        /// definition gives null. Telerik deserializes each kind.
        /// </summary>
        static ReportSource ReadReportSource(XElement e)
        {
            var uri = e.Descendants().FirstOrDefault(x => x.Name.LocalName == "UriReportSource");
            if (uri == null) return null;
            var source = new UriReportSource { Uri = (string)uri.Attribute("Uri") };
            foreach (var p in uri.Descendants().Where(x => x.Name.LocalName == "Parameter"))
                source.Parameters.Add(new Parameter((string)p.Attribute("Name"), p.Elements().FirstOrDefault()?.Value ?? (string)p.Attribute("Value")));
            return source;
        }
    }
}
