// Stand-in for Telerik.Reporting.Processing.RenderingResult: the rendered document and the errors met while processing.
namespace Telerik.Reporting.Processing;

public class RenderingResult
{
    internal RenderingResult(byte[] documentBytes, Exception[] errors)
    {
        DocumentBytes = documentBytes;
        Errors = errors;
    }

    public byte[] DocumentBytes { get; }

    public Exception[] Errors { get; }

    public bool HasErrors => Errors.Length > 0;
}
