// Stand-in for Telerik.Reporting.ReportSource and its kinds: XmlReportSource (a report definition given as XML),
// UriReportSource (the path of a definition file) and InstanceReportSource (a report already read), each carrying
// the parameter values the report runs with.
namespace Telerik.Reporting;

public abstract class ReportSource
{
    public ParameterCollection Parameters { get; } = new();
}

public class XmlReportSource : ReportSource
{
    public string Xml { get; set; }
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
