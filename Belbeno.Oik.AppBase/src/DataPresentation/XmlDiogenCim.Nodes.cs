using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation;

/// <summary>A point of the scheme (the view centre).</summary>
public class XmlDiogenXy
{
	[XmlAttribute("X")]
	public double X { get; set; }

	[XmlAttribute("Y")]
	public double Y { get; set; }
}

/// <summary>An object of the scheme's node collection.</summary>
public class XmlDiogenNode
{
}
