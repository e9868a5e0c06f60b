using System.Xml.Serialization;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// The CIM scheme document: its sheet size ("...;width;height") and its nodes and links.
/// </summary>
[XmlRoot("root")]
public class XmlCimScheme
{
    [XmlAttribute("SchemeStyleKey")]
    public string StyleKey { get; set; } = string.Empty;

    [XmlAttribute("Sheet")]
    public string Size { get; set; } = string.Empty;

    [XmlElement("nodes")]
    public XmlCimSchemeNodesGroup NodesGroup { get; set; } = new();

    [XmlElement("links")]
    public XmlCimSchemeLinksGroup LinksGroup { get; set; } = new();
}

public class XmlCimSchemeNodesGroup
{
    [XmlElement("n")]
    public List<XmlCimSchemeNode> Nodes { get; set; } = new();
}
