using System.Xml.Serialization;

namespace AppBaseNs.DataPresentation; // AppBase.cs

/// <summary>
/// Данные диагональной схемы в формате Diogen
/// </summary>
[XmlRoot("Diagram")]
public class XmlDiogenCim
{
	/// <summary>
	/// Масштаб
	/// </summary>
	[XmlAttribute("Scale")]
	public Double Scale { get; set; } = 1D;

	/// <summary>
	/// ИД документа
	/// </summary>
	[XmlAttribute("DiogenID")]
	public String? DiogenId { get; set; }

	/// <summary>
	/// Описание схемы
	/// </summary>
	[XmlAttribute("Description")]
	public String? Description { get; set; }

	/// <summary>
	/// Библиотеки классов
	/// </summary>
	[XmlElement("Libraries")]
	public XmlDiogenLibraries? Libraries { get; set; }

	/// <summary>
	/// Размер страницы
	/// </summary>
	[XmlElement("Extent")]
	public XmlDiogenExtent? Extent { get; set; }

	/// <summary>
	/// Цвет фона
	/// </summary>
	[XmlElement("BkColor")]
	public XmlDiogenBkColor? BkColor { get; set; }

	/// <summary>
	/// Стили для узлов
	/// </summary>
	[XmlElement("DrawingStyles")]
	public XmlDiogenDrawingStyles? DrawingStyles { get; set; }

	/// <summary>
	/// Условия отображения для наборов
	/// </summary>
	[XmlElement("ElementSets")]
	public XmlDiogenElementSets? ElementSets { get; set; }

	/// <summary>
	/// Произвольные данные
	/// </summary>
	[XmlElement("CustomData")]
	public XmlDiogenCustomData? CustomData { get; set; }

	/// <summary>
	/// Коллекция объектов
	/// </summary>
	[XmlElement("Nodes")]
	public XmlDiogenNodes? Nodes { get; set; }
}

/// <summary>
/// Коллекция библиотек классов
/// </summary>
public class XmlDiogenLibraries
{
	/// <summary>
	/// Библиотека классов
	/// </summary>
	[XmlElement("Library")]
	public List<XmlDiogenLibrary>? Library { get; set; }
}

/// <summary>
/// Библиотека классов
/// </summary>
public class XmlDiogenLibrary
{
	/// <summary>
	/// Имя файла библиотеки
	/// </summary>
	[XmlAttribute("Assembly")]
	public String? Assembly { get; set; }

	/// <summary>
	/// Коллекция классов библиотеки
	/// </summary>
	[XmlElement("ElementTypes")]
	public XmlDiogenElementTypes? ElementTypes { get; set; }
}

/// <summary>
/// Коллекция классов библиотеки
/// </summary>
public class XmlDiogenElementTypes
{
	/// <summary>
	/// Класс библиотеки
	/// </summary>
	[XmlElement("ElementType")]
	public List<XmlDiogenElementType>? ElementType { get; set; }
}

/// <summary>
/// Класс, предоставляемый библиотекой
/// </summary>
public class XmlDiogenElementType
{
	/// <summary>
	/// Название класса
	/// </summary>
	[XmlAttribute("TypeName")]
	public String? TypeName { get; set; }

	/// <summary>
	/// Порядковый идентификатор в библиотеке
	/// </summary>
	[XmlAttribute("TypeID")]
	public Int32 TypeId { get; set; }
}

/// <summary>
/// Размер страницы
/// </summary>
public class XmlDiogenExtent
{
	/// <summary>
	/// Ширина
	/// </summary>
	[XmlAttribute("Width")]
	public Int32 Width { get; set; }

	/// <summary>
	/// Высота
	/// </summary>
	[XmlAttribute("Height")]
	public Int32 Height { get; set; }
}

/// <summary>
/// Цвет фона
/// </summary>
public class XmlDiogenBkColor
{
	/// <summary>
	/// Цветовой канал Alpha-слой
	/// </summary>
	[XmlAttribute("A")]
	public Byte A { get; set; }

	/// <summary>
	/// Цветовой канал Red-слой
	/// </summary>
	[XmlAttribute("R")]
	public Byte R { get; set; }

	/// <summary>
	/// Цветовой канал Green-слой
	/// </summary>
	[XmlAttribute("G")]
	public Byte G { get; set; }

	/// <summary>
	/// Цветовой канал Blue-слой
	/// </summary>
	[XmlAttribute("B")]
	public Byte B { get; set; }
}

/// <summary>
/// Коллекция стилей
/// </summary>
public class XmlDiogenDrawingStyles
{
	/// <summary>
	/// Коллекция текстовых стилей
	/// </summary>
	[XmlElement("TextStyles")]
	public XmlDiogenTextStyles? TextStyles { get; set; }
}

/// <summary>
/// Коллекция текстовых стилей
/// </summary>
public class XmlDiogenTextStyles
{
	/// <summary>
	/// Текстовый стиль
	/// </summary>
	[XmlElement("TextStyle")]
	public List<XmlDiogenTextStyle>? TextStyle { get; set; }
}

/// <summary>
/// Текстовый стиль
/// </summary>
public class XmlDiogenTextStyle
{
	/// <summary>
	/// Имя текстового стиля
	/// </summary>
	[XmlAttribute("Name")]
	public String? Name { get; set; }

	/// <summary>
	/// Форматирование текста
	/// </summary>
	[XmlElement("TextFormat")]
	public XmlDiogenTextFormat? TextFormat { get; set; }
}

/// <summary>
/// Форматирование текста
/// </summary>
public class XmlDiogenTextFormat
{
	/// <summary>
	/// Размер шрифта
	/// </summary>
	[XmlAttribute("FontSize")]
	public Double FontSize { get; set; }

	/// <summary>
	/// Тип шрифта
	/// </summary>
	[XmlAttribute("FontType")]
	public String? FontType { get; set; }

	/// <summary>
	/// Начертание шрифта
	/// </summary>
	[XmlAttribute("FontShape")]
	public String? FontShape { get; set; }

	/// <summary>
	/// Межстрочный интервал
	/// </summary>
	[XmlAttribute("LineSpacing")]
	public Double LineSpacing { get; set; }

	/// <summary>
	/// Цвет текста
	/// </summary>
	[XmlElement("Brush")]
	public XmlDiogenBrush? Brush { get; set; }
}

/// <summary>
/// Кисть (Цвет текста)
/// </summary>
public class XmlDiogenBrush
{
	/// <summary>
	/// Цвет
	/// </summary>
	[XmlAttribute("Color")]
	public String? Color { get; set; }
}

/// <summary>
/// Коллекция условий отображения для наборов
/// </summary>
public class XmlDiogenElementSets
{
	/// <summary>
	/// Условие отображения для набора
	/// </summary>
	[XmlElement("ElementSet")]
	public List<XmlDiogenElementSet>? ElementSet { get; set; }
}

/// <summary>
/// Условие отображения для набора
/// </summary>
public class XmlDiogenElementSet
{
	/// <summary>
	/// Имя набора (для всех наборов - "*")
	/// </summary>
	[XmlAttribute("Name")]
	public String? Name { get; set; }

	/// <summary>
	/// Условия видимости при изменении масштаба
	/// </summary>
	[XmlElement("VisibilityTrigger")]
	public XmlDiogenVisibilityTrigger? VisibilityTrigger { get; set; }
}

/// <summary>
/// Условия видимости при изменении масштаба
/// </summary>
public class XmlDiogenVisibilityTrigger
{
	/// <summary>
	/// Минимальный масштаб
	/// </summary>
	[XmlAttribute("MinScale")]
	public Single MinScale { get; set; }

	/// <summary>
	/// Видимость объекта
	/// </summary>
	[XmlAttribute("Visible")]
	public Boolean Visible { get; set;  } = true;

	/// <summary>
	/// Максимальный масштаб
	/// </summary>
	[XmlAttribute("MaxScale")]
	public Single MaxScale { get; set; } = Single.MaxValue;
}

/// <summary>
/// Произвольные данные
/// </summary>
public class XmlDiogenCustomData
{
	/// <summary>
	/// Параметры отрисовки схемы
	/// </summary>
	[XmlElement("DiagramPresenter")]
	public XmlDiogenDiagramPresenter? DiagramPresenter { get; set; }
}

/// <summary>
/// Параметры отрисовки схемы
/// </summary>
public class XmlDiogenDiagramPresenter
{
	/// <summary>
	/// Центр диагигоналей схемы
	/// </summary>
	[XmlElement("ViewCenter")]
	public XmlDiogenXy? ViewCenter { get; set; }
}

/// <summary>
/// Коллекция объектов
/// </summary>
public class XmlDiogenNodes
{
	/// <summary>
	/// Объект
	/// </summary>
	[XmlElement("Node")]
	public List<XmlDiogenNode>? Node { get; set; }
}
