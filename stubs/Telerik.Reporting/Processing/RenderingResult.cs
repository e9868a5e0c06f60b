// Stand-in for Telerik.Reporting.Processing.RenderingResult: the rendered document, its name and kind, and the errors
// met while processing.
namespace Telerik.Reporting.Processing;

public class RenderingResult
{
    public byte[] DocumentBytes { get; init; } = [];

    public string DocumentName { get; init; }

    public string Extension { get; init; }

    public Exception[] Errors { get; init; } = [];

    public bool HasErrors => Errors.Length > 0;
}
