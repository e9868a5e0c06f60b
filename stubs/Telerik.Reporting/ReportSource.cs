// Stand-in for Telerik.Reporting.ReportSource and Telerik.Reporting.XmlReportSource: a report definition given as XML.
namespace Telerik.Reporting;

public abstract class ReportSource
{
}

public class XmlReportSource : ReportSource
{
    public string Xml { get; set; }
}
