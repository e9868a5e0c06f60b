// Stand-in for the Opc.Ua service types the client calls with (OPC Foundation UA stack): Read (ReadValueId,
// TimestampsToReturn), TranslateBrowsePathsToNodeIds (BrowsePath, RelativePath, BrowsePathResult), diagnostics,
// monitoring modes and data change notifications.

namespace Opc.Ua;

public class RequestHeader
{
}

public class DiagnosticInfo
{
}

public class DiagnosticInfoCollection : List<DiagnosticInfo>
{
}

public enum TimestampsToReturn
{
    Source = 0,
    Server = 1,
    Both = 2,
    Neither = 3,
}

public class ReadValueId
{
    public NodeId NodeId { get; set; }
    public uint AttributeId { get; set; }
}

public class ReadValueIdCollection : List<ReadValueId>
{
}

/// <summary>
/// The reference types the client knows by name (the stand-in's paths follow hierarchical references only).
/// </summary>
public interface ITypeTable
{
}

public class RelativePathElement
{
    public QualifiedName TargetName { get; set; }
}

public class RelativePath
{
    public List<RelativePathElement> Elements { get; } = [];

    /// <summary>
    /// Reads a browse path in the text form: elements separated by '/' (hierarchical reference) or '.'
    /// (aggregate), each "[ns:]BrowseName", e.g. "/Objects/2:Plant/2:Ia".
    /// </summary>
    public static RelativePath Parse(string browsePath, ITypeTable typeTree)
    {
        var path = new RelativePath();
        var parts = browsePath.Split('/', '.');
        for (var i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length == 0)
            {
                if (i == 0) continue;
                throw new ServiceResultException(StatusCodes.BadNoMatch, $"empty element in browse path '{browsePath}'");
            }
            path.Elements.Add(new RelativePathElement { TargetName = QualifiedName.Parse(parts[i]) });
        }
        if (path.Elements.Count == 0)
            throw new ServiceResultException(StatusCodes.BadNoMatch, $"empty browse path '{browsePath}'");
        return path;
    }
}

public class BrowsePath
{
    public NodeId StartingNode { get; set; }
    public RelativePath RelativePath { get; set; }
}

public class BrowsePathCollection : List<BrowsePath>
{
}

public class BrowsePathTarget
{
    public ExpandedNodeId TargetId { get; set; }
}

public class BrowsePathTargetCollection : List<BrowsePathTarget>
{
}

public class BrowsePathResult
{
    public StatusCode StatusCode { get; set; }
    public BrowsePathTargetCollection Targets { get; set; } = [];
}

public class BrowsePathResultCollection : List<BrowsePathResult>
{
}

public enum MonitoringMode
{
    Disabled = 0,
    Reporting = 2,
}

public class MonitoredItemNotification
{
    public uint ClientHandle { get; set; }
    public DataValue Value { get; set; }
}
