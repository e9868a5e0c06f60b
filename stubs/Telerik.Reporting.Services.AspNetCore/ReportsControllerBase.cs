// Stand-in for Telerik.Reporting.Services.AspNetCore.ReportsControllerBase: the report REST service under the derived
// controller's route, as the report viewer calls it: register a client, create a report instance (the resolver gives
// its source; the parameter values go with it), render a document of it (HTML5Interactive is rendered as HTML by the
// report processor), read the document's info and its pages (an HTML document is one page).
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Telerik.Reporting.Processing;

namespace Telerik.Reporting.Services.AspNetCore;

public abstract class ReportsControllerBase : ControllerBase
{
    private static readonly ConcurrentDictionary<string, ReportSource> Instances = new();

    private readonly ReportServiceConfiguration _configuration;

    protected ReportsControllerBase(ReportServiceConfiguration configuration)
    {
        _configuration = configuration;
    }

    public class InstanceRequest
    {
        public string Report { get; set; }

        public Dictionary<string, JsonElement> ParameterValues { get; set; }
    }

    public class DocumentRequest
    {
        public string Format { get; set; }
    }

    [HttpPost("clients")]
    public IActionResult RegisterClient() => Ok(new { clientId = Guid.NewGuid().ToString("N") });

    [HttpPost("clients/{clientId}/instances")]
    public IActionResult CreateInstance(string clientId, [FromBody] InstanceRequest request)
    {
        var values = (request.ParameterValues ?? new()).ToDictionary(p => p.Key, p => (object)Value(p.Value));
        ReportSource source;
        try
        {
            source = _configuration.ReportSourceResolver.Resolve(request.Report, OperationOrigin.CreateReportInstance, values);
        }
        catch (ArgumentException)
        {
            return BadRequest(new { message = "Report not found" });
        }
        foreach (var (name, value) in values) source.Parameters.Add(name, value);
        var instanceId = Guid.NewGuid().ToString("N");
        Instances[clientId + instanceId] = source;
        return Ok(new { instanceId });
    }

    [HttpPost("clients/{clientId}/instances/{instanceId}/documents")]
    public IActionResult CreateDocument(string clientId, string instanceId, [FromBody] DocumentRequest request)
    {
        if (!Instances.TryGetValue(clientId + instanceId, out var source)) return NotFound();
        var format = string.Equals(request.Format, "HTML5Interactive", StringComparison.OrdinalIgnoreCase) ? "HTML" : request.Format;
        // The whole document is rendered before this request returns, so GetDocumentInfo always
        // reports it ready. The Telerik service renders in the background, and clients poll the
        // info endpoint until documentReady is true.
        var result = new ReportProcessor().RenderReport(format, source, new System.Collections.Hashtable());
        if (result.HasErrors)
            return BadRequest(new { message = string.Join("; ", result.Errors.Select(e => e.Message)) });
        var documentId = Guid.NewGuid().ToString("N");
        _configuration.Storage.SetBytes($"{_configuration.HostAppId}-{documentId}", result.DocumentBytes);
        return Ok(new { documentId });
    }

    [HttpGet("clients/{clientId}/instances/{instanceId}/documents/{documentId}/info")]
    public IActionResult GetDocumentInfo(string clientId, string instanceId, string documentId)
        => _configuration.Storage.GetBytes($"{_configuration.HostAppId}-{documentId}") == null
            ? NotFound()
            : Ok(new { documentReady = true });

    [HttpGet("clients/{clientId}/instances/{instanceId}/documents/{documentId}/pages/{page:int}")]
    public IActionResult GetPage(string clientId, string instanceId, string documentId, int page)
    {
        var bytes = _configuration.Storage.GetBytes($"{_configuration.HostAppId}-{documentId}");
        // An HTML document is kept as a single page, so any page number but 1 gives NotFound; the
        // Telerik service splits HTML5Interactive documents into several pages.
        if (bytes == null || page != 1) return NotFound();
        return Ok(new { pageNumber = page, pageContent = Encoding.UTF8.GetString(bytes) });
    }

    private static object Value(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        _ => e.ToString(),
    };
}
