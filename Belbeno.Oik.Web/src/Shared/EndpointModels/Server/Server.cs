/*
 * Contracts for the server identity endpoint, which returns the host, the server name and an
 * online flag, and for the server clock endpoint. Neither endpoint overrides RequiredPermission.
 */
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Server;

public class ServerData : EndpointWithoutRequestData<ServerResponse>
{
    public override string Route => "/api/server";
}

public class ServerResponse : EndpointResponse
{
    [JsonPropertyName("host")] public string Host { get; set; } = string.Empty;
    [JsonPropertyName("server")] public string ServerName { get; set; } = string.Empty;
    [JsonPropertyName("isOnline")] public bool IsOnline { get; set; }
}

public class ServerTimeData : EndpointWithoutRequestData<ServerTimeResponse>
{
    public override string Route => "/api/server/time";
}

public class ServerTimeResponse : EndpointResponse
{
    /// <summary>
    /// Time is nullable, so the response can carry no time.
    /// </summary>
    [JsonPropertyName("time")] public DateTime? Time { get; set; }
}
