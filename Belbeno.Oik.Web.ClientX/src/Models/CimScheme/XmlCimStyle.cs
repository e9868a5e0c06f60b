/*
 * Maps a scheme style XML whose root element is "root". It holds the page background, a list of
 * voltage colors keyed by StyleKey, and a list of node styles keyed by StyleId with stroke and
 * label colors. Both groups are initialized, so a document without "voltages" or "nodes" yields
 * empty lists rather than null.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
///     Класс-модель XML-документа со стилем мнемосхемы.
/// </summary>
[XmlRoot(ElementName = "root")]
public class XmlCimStyle
{
    [XmlAttribute("PageBackground")]
    public string BgColor { get; set; } = string.Empty;

    [XmlElement("voltages")]
    public XmlCimStyleVoltagesGroup VoltagesGroup { get; set; } = new();

    [XmlElement("nodes")]
    public XmlCimStyleNodesGroup NodesGroup { get; set; } = new();
}

public class XmlCimStyleVoltagesGroup
{
    [XmlElement("v")]
    public List<XmlCimStyleVoltage> Voltages { get; set; } = new();
}

public class XmlCimStyleVoltage
{
    [XmlAttribute("StyleKey")]
    public string StyleKey { get; set; } = string.Empty;

    [XmlAttribute("Color")]
    public string Color { get; set; } = string.Empty;
}

public class XmlCimStyleNodesGroup
{
    [XmlElement("n")]
    public List<XmlCimStyleNode> Nodes { get; set; } = new();
}

public class XmlCimStyleNode
{
    [XmlAttribute("StyleId")]
    public int StyleId { get; set; }

    /// <summary>
    /// The XML "StrokeColor" maps to Color, and the label colors also come from attributes whose
    /// names differ from the properties.
    /// </summary>
    [XmlAttribute("StrokeColor")]
    public string Color { get; set; } = string.Empty;

    [XmlAttribute("LabelStrokeColor")]
    public string LabelColor { get; set; } = string.Empty;

    [XmlAttribute("LabelBackgroundColor")]
    public string LabelBgColor { get; set; } = string.Empty;
}
