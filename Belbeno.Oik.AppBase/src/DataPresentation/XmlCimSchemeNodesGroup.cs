/*
 * XML container whose nodes serialize as repeated "n" elements directly inside it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation;

public class XmlCimSchemeNodesGroup
{
    [XmlElement("n")] public List<XmlCimSchemeNode> Nodes { get; set; } = new List<XmlCimSchemeNode>();
}
