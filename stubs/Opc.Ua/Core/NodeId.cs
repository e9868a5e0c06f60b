// Stand-in for Opc.Ua NodeId, ExpandedNodeId, NamespaceTable, QualifiedName, ObjectIds and Attributes
// (OPC Foundation UA stack): node identifiers in their text form "ns=2;s=Name", "i=84", "ns=3;i=1001".

using System.Globalization;

namespace Opc.Ua;

public class NodeId : IEquatable<NodeId>
{
    public ushort NamespaceIndex { get; }
    /// <summary>A uint (numeric identifier) or a string.</summary>
    public object Identifier { get; }

    public NodeId(uint value, ushort namespaceIndex = 0)
    {
        Identifier = value;
        NamespaceIndex = namespaceIndex;
    }

    public NodeId(string value, ushort namespaceIndex)
    {
        Identifier = value;
        NamespaceIndex = namespaceIndex;
    }

    /// <summary>
    /// Reads "ns=N;i=123" or "ns=N;s=text" ("ns=N;" may be left out for namespace 0).
    /// </summary>
    public static NodeId Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, "empty node id");
        var rest = text.Trim();
        ushort ns = 0;
        if (rest.StartsWith("ns=", StringComparison.Ordinal))
        {
            var semi = rest.IndexOf(';');
            if (semi < 0 || !ushort.TryParse(rest.AsSpan(3, semi - 3), NumberStyles.None, CultureInfo.InvariantCulture, out ns))
                throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, $"invalid node id '{text}'");
            rest = rest[(semi + 1)..];
        }
        if (rest.StartsWith("i=", StringComparison.Ordinal)
            && uint.TryParse(rest.AsSpan(2), NumberStyles.None, CultureInfo.InvariantCulture, out var number))
            return new NodeId(number, ns);
        if (rest.StartsWith("s=", StringComparison.Ordinal) && rest.Length > 2)
            return new NodeId(rest[2..], ns);
        // GUID (g=) and opaque (b=) identifiers reach this exception in this stub, while the
        // library's NodeId.Parse also reads those forms.
        throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, $"invalid node id '{text}'");
    }

    public override string ToString()
    {
        var id = Identifier is uint n ? $"i={n}" : $"s={Identifier}";
        return NamespaceIndex == 0 ? id : $"ns={NamespaceIndex};{id}";
    }

    public bool Equals(NodeId other) => other is not null && ToString() == other.ToString();
    public override bool Equals(object obj) => Equals(obj as NodeId);
    public override int GetHashCode() => ToString().GetHashCode();
}

public class ExpandedNodeId
{
    public NodeId InnerNodeId { get; }

    public ExpandedNodeId(NodeId nodeId) => InnerNodeId = nodeId;

    /// <summary>
    /// The node id in the server's namespace table (the stand-in server names only local nodes).
    /// </summary>
    public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable) => nodeId?.InnerNodeId;

    public override string ToString() => InnerNodeId?.ToString() ?? "";
}

public class NamespaceTable
{
    private readonly List<string> _uris;

    public NamespaceTable(IEnumerable<string> uris) => _uris = uris.ToList();
}

public class QualifiedName
{
    public ushort NamespaceIndex { get; }
    public string Name { get; }

    public QualifiedName(string name, ushort namespaceIndex = 0)
    {
        Name = name;
        NamespaceIndex = namespaceIndex;
    }

    /// <summary>"2:Name" or "Name" (namespace 0).</summary>
    public static QualifiedName Parse(string text)
    {
        var colon = text.IndexOf(':');
        if (colon > 0 && ushort.TryParse(text.AsSpan(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out var ns))
            return new QualifiedName(text[(colon + 1)..], ns);
        return new QualifiedName(text);
    }

    public override string ToString() => NamespaceIndex == 0 ? Name : $"{NamespaceIndex}:{Name}";
}

public static class ObjectIds
{
    public static readonly NodeId RootFolder = new(84u);
}

public static class Attributes
{
    public const uint Value = 13;
}
