/*
 * Renders a Telerik XML report template to a PDF file, pointing its data source at the local
 * database port of a connection opened through the telemetry service.
 */
using Telerik.Reporting;

namespace Belbeno.Oik.ReportGenerator.Engines;

public class TelerikReportingEngine : Engine
{
    private readonly string _content;

    public TelerikReportingEngine(TmService tmService, string templatePath, int period, int shift)
        : base(tmService, templatePath, period, shift)
    {
        _content = File.ReadAllText(templatePath);
    }

    protected override async Task GenerateReport()
    {
        string outputPath = PrepareReportPath(".pdf");

        // The connection is disposed only when the method ends, so it stays open through
        // rendering.
        using var rbSql = TmService.InitializeOikSqlConnection();

        string connString = $"Host=localhost;Port={rbSql.Port};Database=oikdb;Timeout=10;Username=postgres;SslMode=Disable;GssEncryptionMode=Disable";

        // Every localOik placeholder in the template is replaced by the built connection string.
        var xrs = new XmlReportSource() { Xml = _content.Replace("localOik", connString) };

        var reportProcessor = new Telerik.Reporting.Processing.ReportProcessor();
        var res = reportProcessor.RenderReport("PDF", xrs, null);

        if (res.HasErrors)
            throw res.Errors[0];

        await using var fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write);
        fileStream.Write(res.DocumentBytes, 0, res.DocumentBytes.Length);
    }
}
