using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>
/// Position of an event in the TM server's event log (the record and its marker).
/// </summary>
public class TmEventElixDto
{
    [JsonPropertyName("r")] public ulong R { get; set; }

    [JsonPropertyName("m")] public ulong M { get; set; }
}

/// <summary>
/// One event or user action of the events archive and the latest events.
/// </summary>
public class SharedEventDto
{
    [JsonPropertyName("elix")] public TmEventElixDto Elix { get; set; }

    /// <summary>The user action's id; null for a TM event.</summary>
    [JsonPropertyName("id")] public Guid? Id { get; set; }

    [JsonPropertyName("imp")] public int Importance { get; set; }

    [JsonPropertyName("t")] public DateTime? Time { get; set; }

    [JsonPropertyName("n")] public string Text { get; set; } = string.Empty;

    [JsonPropertyName("st")] public string StateString { get; set; } = string.Empty;

    [JsonPropertyName("typ")] public string TypeString { get; set; } = string.Empty;

    [JsonPropertyName("u")] public string Username { get; set; } = string.Empty;

    [JsonPropertyName("tm")] public string TmAddrString { get; set; } = string.Empty;

    [JsonPropertyName("nc")] public string NoteComment { get; set; }

    [JsonPropertyName("nt")] public DateTime? NoteTime { get; set; }

    [JsonPropertyName("ntg")] public Guid? NoteTagId { get; set; }
}

/// <summary>A status value of a named tag set, by its point address (TMA).</summary>
public class TmStatusRecordDto
{
    [JsonPropertyName("tma")] public int Tma { get; set; }

    [JsonPropertyName("s")] public int Status { get; set; }

    [JsonPropertyName("f")] public int Flags { get; set; }

    [JsonPropertyName("t")] public DateTime? ChangeTime { get; set; }
}

public class TmAnalogRecordDto
{
    [JsonPropertyName("tma")] public int Tma { get; set; }

    [JsonPropertyName("v")] public float Value { get; set; }

    [JsonPropertyName("f")] public int Flags { get; set; }

    [JsonPropertyName("t")] public DateTime? ChangeTime { get; set; }
}

public class TmAccumRecordDto
{
    [JsonPropertyName("tma")] public int Tma { get; set; }

    [JsonPropertyName("v")] public float Value { get; set; }

    [JsonPropertyName("f")] public int Flags { get; set; }

    [JsonPropertyName("t")] public DateTime? ChangeTime { get; set; }
}

public class UploadTempFileData : EndpointWithoutResponseData<EmptyEndpointRequest>
{
    public override string Route => "/api/upload/temp";

    public override string ContentType => "multipart/form-data";
}
