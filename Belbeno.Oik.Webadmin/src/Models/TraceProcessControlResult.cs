namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Result of a process control action.
/// </summary>
public record TraceProcessControlResult
{
    /// <summary>
    /// Gets a flag of successful process control
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets error string when <see cref="Success"/> is false, else <see cref="string.Empty"/>
    /// </summary>
    public string ErrorMessage { get; init; } = string.Empty;
}
