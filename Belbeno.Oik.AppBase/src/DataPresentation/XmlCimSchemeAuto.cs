/*
 * XML-serializable key/value list: a group holds repeated "i" elements, each storing Key and Value
 * as attributes "Key" and "v".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation;

public class XmlCimSchemeAutoGroup
{
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor.
    /// </summary>
    public XmlCimSchemeAutoGroup() { }
    [XmlElement("i")] public List<XmlCimSchemeAuto> Auto { get; set; } = new();
}

public class XmlCimSchemeAuto
{
    public XmlCimSchemeAuto() { }
    [XmlAttribute("Key")] public string Key { get; set; } = String.Empty;
    [XmlAttribute("v")] public string Value { get; set; } = String.Empty;
}
