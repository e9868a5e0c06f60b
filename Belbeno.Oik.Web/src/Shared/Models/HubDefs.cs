namespace Belbeno.Oik.Web.Shared.Models;

/// <summary>
/// The SignalR hub through which the API relays the TM server's MQTT topics to the clients.
/// </summary>
public static class HubDefs
{
    public const string MqttHubRoute = "/hubs/mqtt";

    /// <summary>The client method the hub calls with one <see cref="MqttKnownTopic"/>.</summary>
    public const string MqttHubMethod = "MqttTopic";
}

/// <summary>
/// The TM server's MQTT topics a client reacts to.
/// </summary>
public enum MqttKnownTopic
{
    Unknown = 0,
    TopologyChangeAll,
    TopologyChangeSome,
    PlacardAdd,
    PlacardEdit,
    PlacardRemove,
    PortableGroundPermit,
    PortableGroundForbid,
    TmAlertAdd,
    TmAlertRemove,
    TmAlertChange,
    TmTagBlockEventsTemporarily,
    TmTagUnblockEvents,
    ServerProblem,
    ServerReconnect,
}

/// <summary>
/// What the API's tokens carry: the client accepts a stored token only with this audience.
/// </summary>
public static class JwtTokenDefs
{
    public const string Issuer = "Belbeno.Oik.Web";

    public const string Audience = "Belbeno.Oik.Web.ClientX";
}
