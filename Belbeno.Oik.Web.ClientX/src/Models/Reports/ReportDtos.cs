/*
 * Flattens status points, analog points and placards into plain rows that a report takes as data.
 * Each point row keeps the address both as a string and as separate channel, RTU and point
 * numbers. Each also keeps the raw flags beside a readable text of them. Analog rows reuse the
 * status rows' flag text, so both kinds list flags the same way.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Reports;

// The rows a report takes as its data (uploaded as JSON for the report page).

public class ReportTmStatusDto
{
    public string TmAddr { get; set; } = string.Empty;
    public int TmAddrCh { get; set; }
    public int TmAddrRtu { get; set; }
    public int TmAddrPoint { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Importance { get; set; }
    public int Status { get; set; }
    public TmFlags Flags { get; set; }
    public TmS2Flags S2Flags { get; set; }
    public DateTime? ChangeTime { get; set; }
    public string ValueToDisplay { get; set; } = string.Empty;
    public string FlagsToDisplay { get; set; } = string.Empty;

    public static ReportTmStatusDto CreateFromTmStatus(TmStatus status) => new()
    {
        TmAddr = status.TmAddr.ToString(),
        TmAddrCh = status.TmAddr.Ch,
        TmAddrRtu = status.TmAddr.Rtu,
        TmAddrPoint = status.TmAddr.Point,
        Name = status.Name,
        Importance = status.Importance,
        Status = status.Status,
        Flags = status.Flags,
        S2Flags = status.S2Flags,
        ChangeTime = status.ChangeTime,
        ValueToDisplay = status.StatusCaption,
        FlagsToDisplay = FlagsText(status.Flags),
    };

    /// <summary>
    /// Lists the name of each defined flag whose bits are all set in flags, joined by commas
    /// without spaces, in ascending value order. None and KnownFlags are left out. A defined
    /// composite value appears alongside its parts when all of its bits are set. When no flag
    /// matches, the result is an empty string.
    /// </summary>
    internal static string FlagsText(TmFlags flags) =>
        string.Join(",", Enum.GetValues<TmFlags>()
            .Where(f => f != TmFlags.None && f != TmFlags.KnownFlags && (flags & f) == f)
            .Select(f => f.ToString()));
}

public class ReportTmAnalogDto
{
    public string TmAddr { get; set; } = string.Empty;
    public int TmAddrCh { get; set; }
    public int TmAddrRtu { get; set; }
    public int TmAddrPoint { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public float Value { get; set; }
    public TmFlags Flags { get; set; }
    public DateTime? ChangeTime { get; set; }
    public string ValueToDisplay { get; set; } = string.Empty;
    public string FlagsToDisplay { get; set; } = string.Empty;

    /// <summary>
    /// The shown text comes from ValueString, while Value keeps the raw number and Unit the unit
    /// beside it.
    /// </summary>
    public static ReportTmAnalogDto CreateFromTmAnalog(TmAnalog analog) => new()
    {
        TmAddr = analog.TmAddr.ToString(),
        TmAddrCh = analog.TmAddr.Ch,
        TmAddrRtu = analog.TmAddr.Rtu,
        TmAddrPoint = analog.TmAddr.Point,
        Name = analog.Name,
        Unit = analog.Unit,
        Value = analog.Value,
        Flags = analog.Flags,
        ChangeTime = analog.ChangeTime,
        ValueToDisplay = analog.ValueString,
        FlagsToDisplay = ReportTmStatusDto.FlagsText(analog.Flags),
    };
}

public class ReportPlacardDto
{
    public Guid Id { get; set; }
    public DateTime CreatedTime { get; set; }
    public string Operator { get; set; } = string.Empty;
    public int? Index { get; set; }
    public string Comment { get; set; } = string.Empty;
    public string TypeName { get; set; } = string.Empty;
    public string LocationScheme { get; set; } = string.Empty;
    public string LocationObject { get; set; } = string.Empty;

    /// <summary>
    /// The object location is the name or default that the placard's Tob gives, rather than an
    /// address.
    /// </summary>
    public static ReportPlacardDto CreateFromPlacardEntity(PlacardEntity placard) => new()
    {
        Id = placard.Id,
        CreatedTime = placard.CreatedTime,
        Operator = placard.Operator,
        Index = placard.Index,
        Comment = placard.Comment,
        TypeName = placard.TypeName,
        LocationScheme = placard.LocationScheme,
        LocationObject = placard.Tob.NameOrDefault,
    };
}
