using Belbeno.Oik.Web.ClientX.Models.Alerts;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models;

/// <summary>Where the TM tree was left: channel, RTU and category ("s", "a", "c").</summary>
public class TmTreeContext : PageContext
{
    public int? ChannelId { get; set; }
    public int? RtuId { get; set; }
    public string? CategoryId { get; set; }

    /// <summary>The path below /tm-tree to come back to, with its leading slash; empty at the root.</summary>
    public string TmTreePath
    {
        get
        {
            if (ChannelId is null) return string.Empty;
            if (RtuId is null) return $"/{ChannelId}";
            return string.IsNullOrEmpty(CategoryId) ? $"/{ChannelId}/{RtuId}" : $"/{ChannelId}/{RtuId}/{CategoryId}";
        }
    }
}

public class ChartContext : PageContext
{
    public string? TmString { get; set; }
    public ChartPageOptions PageOptions { get; set; } = new();
}

public class AlertsMonitorContext : PageContext
{
    public AlertsFilter Filter { get; set; } = new();
}

public class TmLookupContext : PageContext
{
    public TmLookupFilter TmLookupFilter { get; set; } = new();
}
