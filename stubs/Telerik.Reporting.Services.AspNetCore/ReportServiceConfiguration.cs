// Stand-in for Telerik.Reporting.Services: the report service's configuration (where rendered documents are kept,
// the resolver that turns a report name into a report source, the host's id) and the resolver's contract.
namespace Telerik.Reporting.Services;

public enum OperationOrigin
{
    CreateReportInstance,
}

public interface IReportSourceResolver
{
    ReportSource Resolve(string report, OperationOrigin operationOrigin, IDictionary<string, object> currentParameterValues);
}

public interface IStorage
{
    void SetBytes(string key, byte[] value);

    byte[] GetBytes(string key);
}

public class ReportServiceConfiguration
{
    public IStorage Storage { get; set; }

    public IReportSourceResolver ReportSourceResolver { get; set; }

    public string HostAppId { get; set; }
}
