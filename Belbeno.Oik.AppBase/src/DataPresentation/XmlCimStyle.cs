using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation; // AppBase.cs

/// <summary>
/// Xml-представление фала стилей схемы технологического процесса
/// </summary>
[XmlRoot("root")]
public class XmlCimStyle
{
	/// <summary>
	/// Цвет фона страницы
	/// </summary>
	[XmlAttribute("PageBackground")]
	public String BgColor { get; set; } = String.Empty;

	/// <summary>
	/// Набор стилей линий
	/// </summary>
	[XmlElement("voltages")]
	public XmlCimStyleVoltagesGroup VoltagesGroup { get; set; } = new();

	/// <summary>
	/// Набор стилей узлов
	/// </summary>
	[XmlElement("nodes")]
	public XmlCimStyleNodesGroup NodesGroup { get; set; } = new();
}

/// <summary>
/// Группа стилей линий
/// </summary>
public class XmlCimStyleVoltagesGroup
{
	/// <summary>
	/// Набор стилей линий
	/// </summary>
	[XmlElement("v")]
	public List<XmlCimStyleVoltage> Voltages { get; set; } = new List<XmlCimStyleVoltage>();
}

/// <summary>
/// Стиль линии
/// </summary>
public class XmlCimStyleVoltage
{
	/// <summary>
	/// Ключ стиля
	/// </summary>
	[XmlAttribute("StyleKey")]
	public String StyleKey { get; set; } = String.Empty;

	/// <summary>
	/// Цвет не под напряжением
	/// </summary>
	[XmlAttribute("Color")]
	public String Color { get; set; } = String.Empty;
}

/// <summary>
/// Группа стилей узлов
/// </summary>
public class XmlCimStyleNodesGroup
{
	/// <summary>
	/// Набор стилей узлов
	/// </summary>
	[XmlElement("n")]
	public List<XmlCimStyleNode> Nodes { get; set; } = new List<XmlCimStyleNode>();
}

/// <summary>
/// One node style read from a "n" element of the style file. When an attribute is absent,
/// XmlSerializer leaves the initializer value, so the string colours stay empty rather than null
/// and StyleId stays 0. XmlCimSchemeNode.StyleId defaults to 1 instead, so a scheme node with no
/// NodeStyleId attribute never equals a style entry that lacks StyleId.
/// </summary>
public class XmlCimStyleNode
{
	/// <summary>
	/// ИД стиля
	/// </summary>
	[XmlAttribute("StyleId")]
	public Int32 StyleId { get; set; }

	/// <summary>
	/// Цвет линии
	/// </summary>
	[XmlAttribute("StrokeColor")]
	public String Color { get; set; } = String.Empty;

	/// <summary>
	/// Цвет линии надписи
	/// </summary>
	[XmlAttribute("LabelStrokeColor")]
	public String LabelColor { get; set; } = String.Empty;

	/// <summary>
	/// Цвет фона надписи
	/// </summary>
	[XmlAttribute("LabelBackgroundColor")]
	public String LabelBgColor { get; set; } = String.Empty;
}
