namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Represents toolbar arguments to manipulate servers traces
/// </summary>
public class ToolbarTraceOptionsChangedArgs
{
    /// <summary>
    /// Gets a flat to control visibility of TRACE debug items.
    /// </summary>
    public bool Trace { get; init; }

    /// <summary>
    /// Gets a flat to control visibility of VDMESSAGE debug items.
    /// </summary>
    public bool ShowDebugMessages { get; init; }
}
