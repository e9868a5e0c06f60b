// Stand-in for Opc.Ua.Client.Session and CoreClientUtils (OPC Foundation UA stack): a session with an OPC UA
// server over the stand-in's loopback channel: create, read, translate browse paths, subscriptions, close.

using System.Text.Json.Nodes;

namespace Opc.Ua.Client;

public class Session : IDisposable
{
    private readonly UaChannel _channel;
    private readonly int _timeoutMs;
    private readonly List<Subscription> _subscriptions = [];

    public bool Connected => _channel.Connected;
    public bool DeleteSubscriptionsOnClose { get; set; } = true;
    public NamespaceTable NamespaceUris { get; private set; }
    public ITypeTable TypeTree { get; } = new TypeTable();
    public Subscription DefaultSubscription { get; } = new();

    private Session(ConfiguredEndpoint endpoint, UaChannel channel)
    {
        _channel = channel;
        _timeoutMs = endpoint.Configuration.OperationTimeout;
        _channel.Pushed = OnPushed;
    }

    /// <summary>
    /// Opens a channel to the endpoint and activates a session with the user identity.
    /// </summary>
    public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint,
        bool updateBeforeConnect, bool checkDomain, string sessionName, uint sessionTimeout, UserIdentity identity,
        IList<string> preferredLocales)
        => Task.Run(() =>
        {
            // Only the endpoint URL, operation timeout, session name and identity are used. The
            // configuration, updateBeforeConnect, checkDomain, sessionTimeout and preferredLocales
            // arguments are ignored, whereas the OPC Foundation client uses them to refresh the
            // endpoint, match the certificate domain and request the session timeout and locales.
            var channel = new UaChannel(endpoint.Description.EndpointUrl, endpoint.Configuration.OperationTimeout);
            try
            {
                var session = new Session(endpoint, channel);
                var result = session.Call("createsession", new JsonObject
                {
                    ["name"] = sessionName,
                    ["user"] = identity?.UserName,
                    ["password"] = identity?.Password,
                });
                session.NamespaceUris = new NamespaceTable(result["namespaces"]!.AsArray().Select(n => (string)n));
                return session;
            }
            catch
            {
                channel.Dispose();
                throw;
            }
        });

    internal JsonObject Call(string op, JsonObject args = null) => _channel.Request(op, args, _timeoutMs);

    /// <summary>
    /// This returns nothing and ignores maxAge and the request header; the library's Read returns a
    /// ResponseHeader and sends maxAge to the server.
    /// </summary>
    public void Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn,
        ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
    {
        var nodes = new JsonArray();
        foreach (var n in nodesToRead)
            nodes.Add(new JsonObject { ["node"] = n.NodeId?.ToString(), ["attribute"] = n.AttributeId });
        var answer = Call("read", new JsonObject { ["nodes"] = nodes });
        results = [];
        foreach (var v in answer["values"]!.AsArray())
        {
            var dv = UaWire.Decode(v!);
            if (timestampsToReturn is TimestampsToReturn.Server or TimestampsToReturn.Neither) dv.SourceTimestamp = default;
            if (timestampsToReturn is TimestampsToReturn.Source or TimestampsToReturn.Neither) dv.ServerTimestamp = default;
            results.Add(dv);
        }
        diagnosticInfos = [];
    }

    public void TranslateBrowsePathsToNodeIds(RequestHeader requestHeader, BrowsePathCollection browsePaths,
        out BrowsePathResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
    {
        // Each path element is sent as its TargetName alone, and its reference type, IsInverse and
        // IncludeSubtypes are dropped; the library passes all of them to the server.
        var paths = new JsonArray();
        foreach (var p in browsePaths)
            paths.Add(new JsonObject
            {
                ["start"] = p.StartingNode.ToString(),
                ["elements"] = new JsonArray(p.RelativePath.Elements.Select(e => (JsonNode)e.TargetName.ToString()).ToArray()),
            });
        var answer = Call("translate", new JsonObject { ["paths"] = paths });
        results = [];
        foreach (var r in answer["results"]!.AsArray())
        {
            var result = new BrowsePathResult { StatusCode = (uint)r!["status"]! };
            foreach (var t in r["targets"]!.AsArray())
                result.Targets.Add(new BrowsePathTarget { TargetId = new ExpandedNodeId(NodeId.Parse((string)t)) });
            results.Add(result);
        }
        diagnosticInfos = [];
    }

    public bool AddSubscription(Subscription subscription)
    {
        if (_subscriptions.Contains(subscription)) return false;
        subscription.Session = this;
        _subscriptions.Add(subscription);
        return true;
    }

    private void OnPushed(JsonObject push)
    {
        var id = (uint)push["subscription"]!;
        var subscription = _subscriptions.FirstOrDefault(s => s.Id == id);
        subscription?.OnDataChange((uint)push["handle"]!, UaWire.Decode(push["value"]!));
    }

    /// <summary>
    /// This returns nothing, whereas the library's Close returns a StatusCode.
    /// </summary>
    public void Close()
    {
        try
        {
            if (Connected)
                Call("closesession", new JsonObject { ["deleteSubscriptions"] = DeleteSubscriptionsOnClose });
        }
        catch (ServiceResultException)
        {
        }
        _channel.Dispose();
    }

    public void Dispose() => _channel.Dispose();

    private sealed class TypeTable : ITypeTable
    {
    }
}

public static class CoreClientUtils
{
    /// <summary>
    /// Asks the server at the discovery URL for its endpoints and picks one (the stand-in's only endpoint has no
    /// security, whatever useSecurity asks).
    /// </summary>
    public static EndpointDescription SelectEndpoint(ApplicationConfiguration configuration, string discoveryUrl, bool useSecurity)
    {
        using var channel = new UaChannel(discoveryUrl, 15000);
        var endpoints = channel.Request("getendpoints", new JsonObject { ["url"] = discoveryUrl }, 15000)["endpoints"]!.AsArray();
        if (endpoints.Count == 0)
            throw new ServiceResultException(StatusCodes.BadConfigurationError, $"{discoveryUrl} offers no endpoint");
        // Only the URL is filled in, and configuration is unused; the library returns the server's
        // own description, with its security mode, security policy and server certificate.
        return new EndpointDescription { EndpointUrl = (string)endpoints[0] };
    }
}
