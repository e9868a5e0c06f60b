using System.Xml.Serialization;
using AppBaseNs.DataServices;

namespace AppBaseNs.DataPresentation; // AppBase.cs

/// <summary>
/// Xml-представление файла схемы технологического процесса
/// </summary>
[XmlRoot("root")]
public class XmlCimScheme
{
	/// <summary>
	/// ИД стиля
	/// </summary>
	[XmlAttribute("SchemeStyleKey")]
	public String StyleKey { get; set; } = String.Empty;

	/// <summary>
	/// Формат страницы (текст)
	/// </summary>
	[XmlAttribute("Sheet")]
	public String Size { get; set; } = String.Empty;

	/// <summary>
	/// Коллекция элементов на схеме
	/// </summary>
	[XmlElement("elements")]
	public List<XmlCimSchemeElementsGroup> ElementsGroups { get; set; } = new List<XmlCimSchemeElementsGroup>();
}

/// <summary>
/// Группа элементов на схеме
/// </summary>
public class XmlCimSchemeElementsGroup
{
	/// <summary>
	/// Ключ для получения названия присоединения
	/// </summary>
	[XmlAttribute("scope")]
	public String Scope { get; set; } = String.Empty;

	/// <summary>
	/// Битовая маска (Формат схемы в приоритетной шкале: TSA)
	/// </summary>
	[XmlAttribute("flags")]
	public String Flags { get; set; } = String.Empty;

	/// <summary>
	/// Коллекция элементов на схеме
	/// </summary>
	[XmlElement("e")]
	public List<XmlCimSchemeElement> Elements { get; set; } = new List<XmlCimSchemeElement>();
}

/// <summary>
/// Описание отдельного элемента на схеме
/// </summary>
public class XmlCimSchemeElement
{
	/// <summary>
	/// Уникальный идентификатор элемента (не ИД оборудования как в объекте CimNode)
	/// </summary>
	[XmlAttribute("id")]
	public Guid Id { get; set; }

	/// <summary>
	/// ИД класса оборудования
	/// </summary>
	[XmlAttribute("cimClassId")]
	public Int32 CimClassId { get; set; }

	/// <summary>
	/// Узел на схеме
	/// </summary>
	[XmlElement("n")]
	public XmlCimSchemeNode? Node { get; set; }

	/// <summary>
	/// Связь на схеме
	/// </summary>
	[XmlElement("l")]
	public XmlCimSchemeLink? Link { get; set; }
}

/// <summary>
/// Описание узла на схеме
/// </summary>
public class XmlCimSchemeNode
{
	/// <summary>
	/// ИД оборудования в БД
	/// </summary>
	[XmlAttribute("Key")]
	public Int32 Id { get; set; }

	/// <summary>
	/// ИД класса узла на схеме
	/// </summary>
	[XmlAttribute("NodeClassId")]
	public NodeClassId ClassId { get; set; }

	/// <summary>
	/// Название объекта в формате Diogen
	/// </summary>
	[XmlAttribute("DispName")]
	public String DisplayName { get; set; } = String.Empty;

	/// <summary>
	/// Ключ стиля
	/// </summary>
	[XmlAttribute("VoltageKey")]
	public String VoltageKey { get; set; } = String.Empty;

	/// <summary>
	/// ИД класса узлов с кастомными рисунками
	/// </summary>
	[XmlAttribute("CustomClassId")]
	public String? CustomClassId { get; set; }

	/// <summary>
	/// Расположение на схеме
	/// </summary>
	[XmlAttribute("Loc")]
	public String Location { get; set; } = String.Empty;

	/// <summary>
	/// Z-индекс
	/// </summary>
	[XmlAttribute("ZOrder")]
	public Int32 Z { get; set; }

	/// <summary>
	/// Угол поворота
	/// </summary>
	[XmlAttribute("Angle")]
	public Single RotateAngle { get; set; }

	/// <summary>
	/// Ширина
	/// </summary>
	[XmlAttribute("Width")]
	public Single Width { get; set; }

	/// <summary>
	/// Высота
	/// </summary>
	[XmlAttribute("Height")]
	public Single Height { get; set; }

	/// <summary>
	/// Прямоугольник, в котором расположен участок схемы (относится к диагональной схеме)
	/// </summary>
	[XmlAttribute("DocumentBounds")]
	public String? DocumentBounds { get; set; }

	/// <summary>
	/// Рассчитанный цвет фона
	/// </summary>
	[XmlAttribute("Color")]
	public String? Color { get; set; }

	/// <summary>
	/// Скрипт для Diogen ElementNodeBase.ScriptText
	/// </summary>
	[XmlAttribute("ScriptText")]
	public String? Script { get; set; }

	/// <summary>
	/// Состояние выключенности
	/// </summary>
	[XmlAttribute("IsOff")]
	public Int32 IsOff { get; set; } = 0;

	/// <summary>
	/// ИД стиля узла
	/// </summary>
	[XmlAttribute("NodeStyleId")]
	public Int32 StyleId { get; set; } = 1;

	/// <summary>
	/// Кол-во знаков после запятой
	/// </summary>
	[XmlAttribute("Precision")]
	public Int32 Precision { get; set; }

	/// <summary>
	/// Масштаб
	/// </summary>
	[XmlAttribute("Scale")]
	public Single Scale { get; set; } = 1;

	/// <summary>
	/// Единицы измерения
	/// </summary>
	[XmlAttribute("Unit")]
	public String Unit { get; set; } = String.Empty;

	/// <summary>
	/// Цвет единиц измерения
	/// </summary>
	[XmlAttribute("UnitColor")]
	public String? UnitColor { get; set; }

	/// <summary>
	/// Толщина линии
	/// </summary>
	[XmlAttribute("LineWidth")]
	public Int32 LineWidth { get; set; } = 1;

	/// <summary>
	/// Размер шрифта
	/// </summary>
	[XmlAttribute("FontSize")]
	public Int32 FontSize { get; set; }

	/// <summary>
	/// Цвет, когда оборудование включено
	/// </summary>
	[XmlAttribute("OnColor")]
	public String? OnColor { get; set; }

	/// <summary>
	/// Цвет, когда оборудование отключено
	/// </summary>
	[XmlAttribute("OffColor")]
	public String? OffColor { get; set; }

	/// <summary>
	/// Цвет надписи, когда оборудование включено
	/// </summary>
	[XmlAttribute("OnTextColor")]
	public String? OnTextColor { get; set; }

	/// <summary>
	/// Цвет надписи, когда оборудование выключено
	/// </summary>
	[XmlAttribute("OffTextColor")]
	public String? OffTextColor { get; set; }

	/// <summary>
	/// Цвет фона надписи, когда оборудование включено
	/// </summary>
	[XmlAttribute("OnBgColor")]
	public String? OnBgColor { get; set; }

	/// <summary>
	/// Цвет фона надписи, когда оборудование выключено
	/// </summary>
	[XmlAttribute("OffBgColor")]
	public String? OffBgColor { get; set; }

	/// <summary>
	/// Заголовок, когда оборудование включено
	/// </summary>
	[XmlAttribute("OnText")]
	public String? OnText { get; set; }

	/// <summary>
	/// Заголовок, когда оборудование отключено
	/// </summary>
	[XmlAttribute("OffText")]
	public String? OffText { get; set; }

	/// <summary>
	/// ИД изображения из БД
	/// </summary>
	[XmlAttribute("ImageSource")]
	public String? ImageSource { get; set; }

	/// <summary>
	/// Индекс фигуры в схемах в приоритетной шкале (автоматика)
	/// </summary>
	[XmlAttribute("Figure")]
	public String? FigureId { get; set; }

	/// <summary>
	/// Цвет фона для элементов в приоритетной шкале (включен)
	/// </summary>
	[XmlAttribute("OnFill")]
	public String? OnFillColor { get; set; }

	/// <summary>
	/// Цвет фона для элементов в приоритетной шкале (выключен)
	/// </summary>
	[XmlAttribute("OffFill")]
	public String? OffFillColor { get; set; }

	/// <summary>
	/// Описание надписи
	/// </summary>
	[XmlElement("label")]
	public XmlCimSchemeLabel? Label { get; set; }

	/// <summary>
	/// Группа обмоток
	/// </summary>
	[XmlElement("Windings")]
	public XmlCimSchemeWindingsGroup? WindingsGroup { get; set; }

	/// <summary>
	/// Группа привязок к ТМ
	/// </summary>
	[XmlElement("bindings")]
	public XmlCimSchemeBindingsGroup? BindingsGroup { get; set; }
}

/// <summary>
/// Группа обмоток
/// </summary>
public class XmlCimSchemeWindingsGroup
{
	/// <summary>
	/// Кол-во объектов в группе
	/// </summary>
	[XmlAttribute("Count")]
	public Int32 Count { get; set; }

	/// <summary>
	/// Обмотки
	/// </summary>
	[XmlElement("w")]
	public List<XmlCimSchemeWinding> Windings { get; set; } = new List<XmlCimSchemeWinding>();
}

/// <summary>
/// Обмотка
/// </summary>
public class XmlCimSchemeWinding
{
	/// <summary>
	/// Ключ стиля
	/// </summary>
	[XmlAttribute("VoltageKey")]
	public String VoltageKey { get; set; } = String.Empty;

	/// <summary>
	/// Тип обмотки
	/// </summary>
	[XmlAttribute("Type")]
	public String Type { get; set; } = String.Empty;
}

/// <summary>
/// Коллекция привязок к ТМ
/// </summary>
public class XmlCimSchemeBindingsGroup
{
	/// <summary>
	/// Привязки
	/// </summary>
	[XmlElement("i")]
	public List<XmlCimSchemeBinding> Bindings { get; set; } = new List<XmlCimSchemeBinding>();
}

/// <summary>
/// Привязка к ТМ
/// </summary>
public class XmlCimSchemeBinding
{
	/// <summary>
	/// Тип привязки
	/// </summary>
	[XmlAttribute("type")]
	public CimBindingType BindingType { get; set; } = CimBindingType.None;

	/// <summary>
	/// Адрес ТМ в формате "bbb.nn" или "bbb.ssssss.nn"
	/// </summary>
	[XmlAttribute("tma")]
	public String TmAddrString { get; set; } = String.Empty;
}

/// <summary>
/// Описание надписи на схеме
/// </summary>
public class XmlCimSchemeLabel
{
	/// <summary>
	/// Положение относительно оборудования
	/// </summary>
	[XmlAttribute("Disposition")]
	public String? Position { get; set; }

	/// <summary>
	/// Отображать надпись
	/// </summary>
	[XmlAttribute("Visible")]
	public Boolean IsVisible { get; set; }

	/// <summary>
	/// Размер шрифта
	/// </summary>
	[XmlAttribute("FontSize")]
	public Single FontSize { get; set; }

	/// <summary>
	/// Шрифт жирный
	/// </summary>
	[XmlAttribute("FontBold")]
	public Boolean IsFontBold { get; set; }

	/// <summary>
	/// Угол поворота
	/// </summary>
	[XmlAttribute("Angle")]
	public Single RotateAngle { get; set; }

	/// <summary>
	/// Текст надписи
	/// </summary>
	[XmlAttribute("Label")]
	public String Label { get; set; } = String.Empty;

	/// <summary>
	/// Цвет надписи
	/// </summary>
	[XmlAttribute("Color")]
	public String? Color { get; set; }

	/// <summary>
	/// Цвет фона
	/// </summary>
	[XmlAttribute("Bg")]
	public String? BgColor { get; set; }

	/// <summary>
	/// Расположение текста
	/// </summary>
	[XmlAttribute("TextAlign")]
	public String TextAlignment { get; set; } = String.Empty;
}

/// <summary>
/// Описание связи на схеме
/// </summary>
public class XmlCimSchemeLink
{
	/// <summary>
	/// ИД присоединения в БД
	/// </summary>
	[XmlAttribute("Key")]
	public Int32 Id { get; set; }

	/// <summary>
	/// Ключ стиля
	/// </summary>
	[XmlAttribute("VoltageKey")]
	public String VoltageKey { get; set; } = String.Empty;

	/// <summary>
	/// Точки линии в формате X1:Y1;X2:Y2
	/// </summary>
	[XmlAttribute("Points")]
	public String Points { get; set; } = String.Empty;

	/// <summary>
	/// Цвет для Diogen WireBase.LineBrush
	/// </summary>
	[XmlAttribute("Color")]
	public String? Color { get; set; }
}
