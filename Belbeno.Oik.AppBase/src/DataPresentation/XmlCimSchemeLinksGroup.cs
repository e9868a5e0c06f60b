/*
 * XML container whose links serialize as repeated "l" elements directly inside it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation;

public class XmlCimSchemeLinksGroup
{
    [XmlElement("l")] public List<XmlCimSchemeLink> Links { get; set; } = new List<XmlCimSchemeLink>();
}
