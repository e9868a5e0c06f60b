/*
 * Holds the classes that XmlSerializer maps a scheme configuration XML onto. A node carries its
 * attributes plus optional child groups for automation values, the label, windings and telemetry
 * bindings, and links carry their points as text. Property names differ from the XML names, so the
 * strings in the XmlAttribute and XmlElement markers are what must match the document. Colors,
 * points, the location and addresses stay as raw strings, and no parsing happens in these classes.
 * Because XmlSerializer assigns only the attributes that are present, the property initializers
 * act as the defaults for missing ones.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
///     Класс-модель узла XML-документа с конфигурацией мнемосхемы.
/// </summary>
public class XmlCimSchemeNode
{
    /// <summary>
    /// The XML "Key" maps to Id; nothing here checks for duplicate keys.
    /// </summary>
    [XmlAttribute("Key")]
    public int Id { get; set; }

    [XmlAttribute("DispName")]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// XmlSerializer needs the attribute text to match a NodeClassId member and throws when reading
    /// an unknown value.
    /// </summary>
    [XmlAttribute("NodeClassId")]
    public NodeClassId ClassId { get; set; }

    [XmlAttribute("CustomClassId")]
    public string? CustomClassId { get; set; }

    [XmlAttribute("VoltageKey")]
    public string VoltageKey { get; set; } = string.Empty;

    [XmlAttribute("Loc")]
    public string Location { get; set; } = string.Empty;

    [XmlAttribute("ZOrder")]
    public int Z { get; set; }

    /// <summary>
    /// StyleId defaults to 1, Scale to 1 and LineWidth to 1 when their attributes are absent.
    /// </summary>
    [XmlAttribute("NodeStyleId")]
    public int StyleId { get; set; } = 1;

    [XmlAttribute("Angle")]
    public float RotateAngle { get; set; }

    [XmlAttribute("Width")]
    public float Width { get; set; }

    [XmlAttribute("Height")]
    public float Height { get; set; }

    [XmlAttribute("Scale")]
    public float Scale { get; set; } = 1f;

    [XmlAttribute("Color")]
    public string? Color { get; set; }

    [XmlAttribute("Unit")]
    public string Unit { get; set; } = string.Empty;

    [XmlAttribute("ScriptText")]
    public string? Script { get; set; }

    /// <summary>
    /// IsOff is read as an integer, so any integer text is accepted, not only 0 or 1.
    /// </summary>
    [XmlAttribute("IsOff")]
    public int IsOff { get; set; }

    [XmlAttribute("Precision")]
    public int Precision { get; set; }

    [XmlAttribute("UnitColor")]
    public string? UnitColor { get; set; }

    [XmlAttribute("FontSize")]
    public int FontSize { get; set; }

    [XmlAttribute("OnColor")]
    public string? OnColor { get; set; }

    [XmlAttribute("OffColor")]
    public string? OffColor { get; set; }

    [XmlAttribute("OnTextColor")]
    public string? OnTextColor { get; set; }

    [XmlAttribute("OffTextColor")]
    public string? OffTextColor { get; set; }

    [XmlAttribute("OnBgColor")]
    public string? OnBgColor { get; set; }

    [XmlAttribute("OffBgColor")]
    public string? OffBgColor { get; set; }

    [XmlAttribute("OnText")]
    public string? OnText { get; set; }

    [XmlAttribute("OffText")]
    public string? OffText { get; set; }

    [XmlAttribute("ImageSource")]
    public string? ImageSource { get; set; }

    [XmlAttribute("LineWidth")]
    public int LineWidth { get; set; } = 1;

    [XmlAttribute("Figure")]
    public string? FigureId { get; set; }

    [XmlAttribute("OnFill")]
    public string? OnFillColor { get; set; }

    [XmlAttribute("OffFill")]
    public string? OffFillColor { get; set; }

    /// <summary>
    /// These child elements are optional, and a missing one leaves its property null.
    /// </summary>
    [XmlElement("auto")]
    public XmlCimSchemeAutoGroup? AutoGroup { get; set; }

    [XmlElement("label")]
    public XmlCimSchemeLabel? Label { get; set; }

    [XmlElement("Windings")]
    public XmlCimSchemeWindingsGroup? WindingsGroup { get; set; }

    [XmlElement("bindings")]
    public XmlCimSchemeBindingsGroup? BindingsGroup { get; set; }
}

/// <summary>
/// With XmlElement on a List, each "i" item is a direct child of "auto" rather than sitting under
/// an extra list element.
/// </summary>
public class XmlCimSchemeAutoGroup
{
    [XmlElement("i")]
    public List<XmlCimSchemeAuto> Auto { get; set; } = new();
}

public class XmlCimSchemeAuto
{
    [XmlAttribute("Key")]
    public string Key { get; set; } = string.Empty;

    [XmlAttribute("v")]
    public string Value { get; set; } = string.Empty;
}

public class XmlCimSchemeWindingsGroup
{
    /// <summary>
    /// Count is read as given and is not checked against the number of "w" children.
    /// </summary>
    [XmlAttribute("Count")]
    public int Count { get; set; }

    [XmlElement("w")]
    public List<XmlCimSchemeWinding> Windings { get; set; } = new();
}

public class XmlCimSchemeWinding
{
    [XmlAttribute("VoltageKey")]
    public string VoltageKey { get; set; } = string.Empty;

    [XmlAttribute("Type")]
    public string Type { get; set; } = string.Empty;
}

public class XmlCimSchemeBindingsGroup
{
    [XmlElement("i")]
    public List<XmlCimSchemeBinding> Bindings { get; set; } = new();
}

public class XmlCimSchemeBinding
{
    /// <summary>
    /// The binding type defaults to CimBindingType.None when the attribute is absent; an unknown
    /// value makes XmlSerializer throw.
    /// </summary>
    [XmlAttribute("type")]
    public CimBindingType BindingType { get; set; } = CimBindingType.None;

    /// <summary>
    /// The telemetry address is kept as raw text.
    /// </summary>
    [XmlAttribute("tma")]
    public string TmAddrString { get; set; } = string.Empty;
}

public class XmlCimSchemeLabel
{
    [XmlAttribute("Label")]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// XmlSerializer reads bool attributes from "true", "false", "1" or "0" and throws on other
    /// text.
    /// </summary>
    [XmlAttribute("Visible")]
    public bool IsVisible { get; set; }

    [XmlAttribute("Disposition")]
    public string Position { get; set; } = string.Empty;

    [XmlAttribute("FontSize")]
    public float FontSize { get; set; }

    [XmlAttribute("FontBold")]
    public bool IsFontBold { get; set; }

    [XmlAttribute("Angle")]
    public float RotateAngle { get; set; }

    [XmlAttribute("TextAlign")]
    public string TextAlignment { get; set; } = string.Empty;

    [XmlAttribute("Color")]
    public string? Color { get; set; }

    [XmlAttribute("Bg")]
    public string? BgColor { get; set; }
}

/// <summary>
/// Collects the "l" elements, each read as one link.
/// </summary>
public class XmlCimSchemeLinksGroup
{
    [XmlElement("l")]
    public List<XmlCimSchemeLink> Links { get; set; } = new();
}

public class XmlCimSchemeLink
{
    [XmlAttribute("Key")]
    public int Id { get; set; }

    [XmlAttribute("VoltageKey")]
    public string VoltageKey { get; set; } = string.Empty;

    /// <summary>
    /// Points stay as one unparsed string.
    /// </summary>
    [XmlAttribute("Points")]
    public string Points { get; set; } = string.Empty;

    [XmlAttribute("Color")]
    public string? Color { get; set; }
}
