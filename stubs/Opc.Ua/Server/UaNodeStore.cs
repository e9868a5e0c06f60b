// Part of the OPC UA stack stand-in: the stand-in OPC UA server's address space (stands in for a real OPC UA
// server's nodes). Variable nodes with their node id, browse path, built-in type, value and status, loaded from a
// JSON file; a node with "values" steps through them every "periodMs".

using System.Text.Json.Nodes;

namespace Opc.Ua.Server;

public sealed class UaNode
{
    public NodeId NodeId { get; init; }
    /// <summary>Browse names from the root folder, e.g. ["Objects", "2:Plant", "2:Ia"].</summary>
    public string[] Path { get; init; }
    public BuiltInType Type { get; init; }
    public object Value { get; set; }
    public StatusCode Status { get; set; }
    public DateTime SourceTimestamp { get; set; }
    public object[] Values { get; init; } = [];
    public int PeriodMs { get; init; }
    public int NextIndex { get; set; }
    public DateTime NextChange { get; set; }

    public DataValue ToDataValue() => new(new Variant(Value), Status, SourceTimestamp, DateTime.UtcNow);
}

public sealed class UaNodeStore
{
    public List<string> Namespaces { get; } = [];
    public List<(string Name, string Password)> Users { get; } = [];
    public bool AllowAnonymous { get; private set; } = true;
    public List<UaNode> Nodes { get; } = [];

    /// <summary>
    /// Reads a nodes file: {"namespaces": [...], "anonymous": true, "users": [{"name","password"}], "nodes":
    /// [{"nodeId", "path", "type", "value", "status", "values", "periodMs"}]}.
    /// </summary>
    public static UaNodeStore Load(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path))!;
        var store = new UaNodeStore();
        store.Namespaces.AddRange(root["namespaces"]?.AsArray().Select(n => (string)n) ?? ["http://opcfoundation.org/UA/"]);
        store.AllowAnonymous = (bool?)root["anonymous"] ?? true;
        foreach (var u in root["users"]?.AsArray() ?? [])
            store.Users.Add(((string)u!["name"], (string)u["password"]));
        var now = DateTime.UtcNow;
        foreach (var n in root["nodes"]!.AsArray())
        {
            var type = Enum.Parse<BuiltInType>((string)n!["type"]!);
            var node = new UaNode
            {
                NodeId = NodeId.Parse((string)n["nodeId"]),
                Path = RelativePath.Parse((string)n["path"]!, null).Elements.Select(e => e.TargetName.ToString()).ToArray(),
                Type = type,
                Value = TypeInfo.Cast(n["value"]!.ToString(), type),
                Status = ParseStatus((string)n["status"]),
                SourceTimestamp = now,
                Values = n["values"]?.AsArray().Select(v => TypeInfo.Cast(v!.ToString(), type)).ToArray() ?? [],
                PeriodMs = (int?)n["periodMs"] ?? 0,
            };
            node.NextChange = now.AddMilliseconds(node.PeriodMs);
            store.Nodes.Add(node);
        }
        return store;
    }

    /// <summary>A status by name ("Good", "Bad", "UncertainLastUsableValue"...) or number; none is Good.</summary>
    public static StatusCode ParseStatus(string text)
    {
        if (string.IsNullOrEmpty(text)) return StatusCodes.Good;
        var field = typeof(StatusCodes).GetField(text);
        if (field != null) return (uint)field.GetValue(null)!;
        return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? Convert.ToUInt32(text[2..], 16)
            : uint.Parse(text);
    }

    public UaNode Find(string nodeId) => Nodes.FirstOrDefault(n => n.NodeId.ToString() == nodeId);
}
