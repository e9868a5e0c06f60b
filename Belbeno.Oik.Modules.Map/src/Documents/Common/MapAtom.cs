using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

/// <summary>
/// Базовый класс для атомов.
/// </summary>
public abstract class MapAtom : ModelBase
{
	private bool _isXxx;

	public bool IsXxx
	{
		get => _isXxx;
		set => SetPropertyValue(ref _isXxx, value);
	}

	/// <summary>
	/// Владелец.
	/// </summary>
	public MapEntity Owner { get; }

	/// <summary>
	/// Тип атома.
	/// </summary>
	public abstract MapAtomType AtomType { get; }

	/// <summary>
	/// Курсор.
	/// </summary>
	public System.Windows.Input.Cursor? Cursor => Owner.Cursor;

	/// <summary>
	/// Область масштабов.
	/// </summary>
	public ZoomRange ZoomRange { get; set; }

	/// <summary>
	/// Z-index.
	/// </summary>
	public int ZIndex { get; set; }

	/// <summary>
	/// Z-Index по умолчанию.
	/// </summary>
	public virtual int DefaultZIndex => 100;

	/// <summary>
	/// Создаёт экземпляр класса.
	/// </summary>
	protected MapAtom(MapEntity owner)
	{
		Owner = owner;
		// Starts with the owner's zoom range; the XML may override it.
		ZoomRange = owner.ZoomRange;
		// DefaultZIndex is virtual and called from the constructor, so an override runs before the
		// derived constructor body.
		ZIndex = DefaultZIndex;
	}

	#region Serialization

	/// <summary>
	/// Загружает состояние атома из XML-элемента.
	/// </summary>
	public bool LoadFromXElement(LoadingContext context)
	{
		// Root attributes are read first; if any is rejected the core load is skipped and the
		// result is false.
		if (!LoadRootAttributes(context))
			return false;
		return LoadFromXElementCore(context);
	}

	protected bool LoadRootAttributes(LoadingContext context)
	{
		foreach (var attr in context.AtomElement.Attributes())
		{
			var name = attr.Name.LocalName;
			switch (name)
			{
				case "ZoomRange":
					ZoomRange = ZoomRange.Parse(attr.Value);
					break;


				case "ZIndex":
					// An unparsable value falls back to the default Z-index.
					ZIndex = ConvertUtils.Parse(attr.Value, DefaultZIndex);
					break;

				default:
					// Unknown attributes go to derived types; one refusal stops loading at once.
					if (!LoadRootAttribute(context, attr))
						return false;
					break;
			}
		}
		return true;
	}

	protected virtual bool LoadRootAttribute(LoadingContext context, XAttribute attr)
	{
		return true;
	}

	/// <summary>
	/// Загружает атрибуты атома из XML-элемента.
	/// </summary>
	protected virtual bool LoadFromXElementCore(LoadingContext context)
	{
		return true;
	}

	/// <summary>
	/// Запись в XML.
	/// </summary>
	public void SerializeToXmlWriter(XmlWriter writer)
	{
		writer.WriteStartElement("atom");
		SerializeToXmlRootAttributes(writer);
		SerializeToXmlMore(writer);
		writer.WriteEndElement();
	}

	/// <summary>
	/// Запись в XML атрибутов корневого XML-тега.
	/// </summary>
	protected virtual void SerializeToXmlRootAttributes(XmlWriter writer)
	{
		// The type is stored as its integer value, so renumbering MapAtomType changes how saved
		// XML is read.
		writer.WriteAttributeString("AtomType", ((int)AtomType).ToString());

		if (!ZoomRange.IsEmpty)
			writer.WriteAttributeString("ZoomRange", ZoomRange.ToString(CultureInfo.InvariantCulture));

		// Zero, negative and default Z-index values are not written; on load a missing attribute
		// leaves DefaultZIndex in place.
		if (ZIndex > 0 && ZIndex != DefaultZIndex)
			writer.WriteAttributeString("ZIndex", ZIndex.ToString());
	}

	/// <summary>
	/// Запись в XML остального.
	/// </summary>
	protected virtual void SerializeToXmlMore(XmlWriter writer)
	{
	}

	#endregion

	#region Public methods

	public virtual void OnItemsRequest()
	{
	}

	#endregion
}
