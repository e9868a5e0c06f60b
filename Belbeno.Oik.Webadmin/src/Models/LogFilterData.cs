namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Query limits for reading logs; both time bounds are optional and null means unset.
/// </summary>
public class LogFilterData
{
    /// <summary>
    /// Max Records
    /// </summary>
    public int MaxRecords { get; set; }

    /// <summary>
    /// Start Time
    /// </summary>
    public DateTime? StartTime { get; set; }

    /// <summary>
    /// End Time
    /// </summary>
    public DateTime? EndTime { get; set; } = null;
}
