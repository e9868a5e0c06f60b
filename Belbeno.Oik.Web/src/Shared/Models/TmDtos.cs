using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.EndpointModels;

namespace Belbeno.Oik.Web.Shared.Models;

// The TM points as the API sends them. A point carries its full address ("tma", in the short
// form "ch:rtu:point") so the client builds its own model from it alone.

public class TmChannelDto
{
    [JsonPropertyName("id")] public int ChannelId { get; set; }

    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
}

public class TmRtuDto
{
    [JsonPropertyName("chId")] public int ChannelId { get; set; }

    [JsonPropertyName("id")] public int RtuId { get; set; }

    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
}

/// <summary>What every point carries: its address, name, flags, change time and the value as shown.</summary>
public abstract class TmTagDto
{
    [JsonPropertyName("tma")] public string TmAddr { get; set; } = string.Empty;

    /// <summary>The point number alone, as the TM tree's lists give it (their channel and RTU are the request's).</summary>
    [JsonPropertyName("id")] public int TmAddrPoint { get; set; }

    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("f")] public int Flags { get; set; }

    [JsonPropertyName("t"), JsonConverter(typeof(UnixDateTimeConverter))] public DateTime? ChangeTime { get; set; }

    [JsonPropertyName("dispV")] public string ValueToDisplay { get; set; } = string.Empty;
}

public class TmStatusDto : TmTagDto
{
    [JsonPropertyName("s")] public int Status { get; set; }

    [JsonPropertyName("s2")] public int S2Flags { get; set; }
}

public class TmAnalogDto : TmTagDto
{
    [JsonPropertyName("v")] public float Value { get; set; }

    [JsonPropertyName("u")] public string Unit { get; set; } = string.Empty;
}

public class TmAccumDto : TmTagDto
{
    [JsonPropertyName("v")] public float Value { get; set; }

    [JsonPropertyName("u")] public string Unit { get; set; } = string.Empty;
}

/// <summary>
/// A status with its values and its properties (lookups, tag lists).
/// </summary>
public class SharedTmStatusDto : TmStatusDto
{
    [JsonPropertyName("cl")] public int? ClassId { get; set; }

    [JsonPropertyName("imp")] public int Importance { get; set; }

    [JsonPropertyName("ns")] public int NormalStatus { get; set; }
}

/// <summary>
/// An analog with its values and its properties (lookups, tag lists, the TM tree).
/// </summary>
public class SharedTmAnalogDto : TmAnalogDto
{
    [JsonPropertyName("cl")] public int? ClassId { get; set; }

    [JsonPropertyName("pr")] public int Precision { get; set; }

    [JsonPropertyName("tr")] public int Teleregulation { get; set; }
}
