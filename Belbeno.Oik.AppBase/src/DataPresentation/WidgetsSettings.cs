/*
 * Holds the settings types for the widgets: launching a program, the main-alarm lamp, the clock,
 * charts, opening documents or document lists, interface profiles, the map and group graphs. Every
 * class except GroupGraphWidgetSettings derives from WidgetConfig. In those classes each property
 * has a private backing field. Each setter passes that field by reference, with the new value and
 * the property name, to SetPropertyValue, which is inherited from the WidgetConfig hierarchy.
 * Display attributes give each property a label and an Order that starts at 1 in every class and
 * counts up without gaps. GroupGraphWidgetSettings uses plain auto-properties, so its setters do
 * not go through SetPropertyValue.
 */
using Belbeno.Oik.Utils;
using System.ComponentModel.DataAnnotations;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataPresentation; // AppBase.cs

/// <summary>
/// Настройки виджета "Запуск программы"
/// </summary>
public class StartProcessWidgetSettings : WidgetConfig
{
	/// <summary>
	/// Setters pass these fields by ref, so SetPropertyValue can write them directly; outside the
	/// constructor, code should assign the properties rather than the fields, so that the call
	/// runs.
	/// </summary>
	private String? _filename;
	private String? _arguments;
	private Boolean _queryExtraArguments;
	private Boolean _useLoginInfo;
	private Boolean _requireConfirmation;
	private StartProcessWidgetCaptionMode _captionMode;
	private String? _customCaption;
	private String? _customImageBase64;

	[Display(Name = "Имя программы/документа для запуска", Order = 1)]
	public String? Filename
	{
		get => _filename;
		// nameof(Filename) makes the compiler produce the name string, so renaming the property
		// also renames the name handed to SetPropertyValue.
		set => SetPropertyValue(ref _filename, value, nameof(Filename));
	}

	[Display(Name = "Аргументы для запуска", Order = 2)]
	public String? Arguments
	{
		get => _arguments;
		set => SetPropertyValue(ref _arguments, value, nameof(Arguments));
	}

	[Display(Name = "Запрашивать дополнительные аргументы", Order = 3)]
	public Boolean QueryExtraArguments
	{
		get => _queryExtraArguments;
		set => SetPropertyValue(ref _queryExtraArguments, value, nameof(QueryExtraArguments));
	}

	[Display(Name = "Передавать параметры подключения", Order = 4)]
	public Boolean UseLoginInfo
	{
		get => _useLoginInfo;
		set => SetPropertyValue(ref _useLoginInfo, value, nameof(UseLoginInfo));
	}

	[Display(Name = "Требовать подтверждение при нажатии", Order = 5)]
	public Boolean RequireConfirmation
	{
		get => _requireConfirmation;
		set => SetPropertyValue(ref _requireConfirmation, value, nameof(RequireConfirmation));
	}

	/// <summary>
	/// CaptionMode is never assigned in the constructor, so it starts as the enum value 0.
	/// </summary>
	[Display(Name = "Подпись к виджету", Order = 6)]
	public StartProcessWidgetCaptionMode CaptionMode
	{
		get => _captionMode;
		set => SetPropertyValue(ref _captionMode, value, nameof(CaptionMode));
	}

	[Display(Name = "Произвольная подпись виджета", Order = 7)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	[Display(Name = "Произвольная иконка виджета (base64)", Order = 8)]
	public String? CustomImageBase64
	{
		get => _customImageBase64;
		set => SetPropertyValue(ref _customImageBase64, value, nameof(CustomImageBase64));
	}

	/// <summary>
	/// Both assignments store false, which a Boolean field already holds, but because they go
	/// through the setters, SetPropertyValue runs for each during construction; the other fields
	/// keep null or 0.
	/// </summary>
	public StartProcessWidgetSettings()
	{
		RequireConfirmation = false;
		QueryExtraArguments = false;
	}
}

/// <summary>
/// Настройки виджета "Светильник главной аварии"
/// </summary>
public class AlertSingleBarWidgetSettings : WidgetConfig
{
	private AlertSingleBarImportance _importance;
	private AlertSingleBarCaptionMode _captionMode;
	private String? _customCaption;

	[Display(Name = "Уровень важности тревог", Order = 1)]
	public AlertSingleBarImportance Importance
	{
		get => _importance;
		set => SetPropertyValue(ref _importance, value, nameof(Importance));
	}

	[Display(Name = "Подпись к виджету", Order = 2)]
	public AlertSingleBarCaptionMode CaptionMode
	{
		get => _captionMode;
		set => SetPropertyValue(ref _captionMode, value, nameof(CaptionMode));
	}

	[Display(Name = "Текст произвольной подписи", Order = 3)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	public AlertSingleBarWidgetSettings()
	{
		// New lamp widgets start at importance Imp3 with the importance-alias caption;
		// CustomCaption stays null until set.
		Importance = AlertSingleBarImportance.Imp3;
		CaptionMode = AlertSingleBarCaptionMode.ImportanceAlias;
	}
}

/// <summary>
/// Настройки виджета "Часы"
/// </summary>
public class ClockWidgetSettings : WidgetConfig
{
	/// <summary>
	/// Because the field is a nullable Single, it can be left null, and a fractional offset such as
	/// 5.5 fits, which an Int32 would not hold.
	/// </summary>
	private Single? _timeZone;
	private String? _timeZoneCaption;

	[Display(Name = "Часовой пояс (относительно UTC)", Order = 1)]
	public Single? TimeZone
	{
		get => _timeZone;
		set => SetPropertyValue(ref _timeZone, value, nameof(TimeZone));
	}

	[Display(Name = "Произвольная подпись к часовому поясу", Order = 2)]
	public String? TimeZoneCaption
	{
		get => _timeZoneCaption;
		set => SetPropertyValue(ref _timeZoneCaption, value, nameof(TimeZoneCaption));
	}

	/// <summary>
	/// The constructor sets nothing, so both TimeZone and TimeZoneCaption start as null.
	/// </summary>
	public ClockWidgetSettings()
	{
	}
}

/// <summary>
/// Настройки виджета "График"
/// </summary>
public class ChartWidgetSettings : WidgetConfig
{
	private ChartWidgetSettingsMode _mode;
	private Int32 _minutes;

	[Display(Name = "Тип ретроспективы", Order = 1)]
	public ChartWidgetSettingsMode Mode
	{
		get => _mode;
		set => SetPropertyValue(ref _mode, value, nameof(Mode));
	}

	/// <summary>
	/// Unlike Zoom in MapWidgetSettings, Minutes has no Range attribute, so zero or negative values
	/// reach SetPropertyValue unchecked by any annotation.
	/// </summary>
	[Display(Name = "Количество минут (срезы и импульс-архив)", Order = 2)]
	public Int32 Minutes
	{
		get => _minutes;
		set => SetPropertyValue(ref _minutes, value, nameof(Minutes));
	}

	public ChartWidgetSettings()
	{
		// A new chart widget starts in Retro mode with Minutes set to 5; both values go through
		// the setters.
		Mode = ChartWidgetSettingsMode.Retro;
		Minutes = 5;
	}
}

/// <summary>
/// Настройки виджета "Открыть документ"
/// </summary>
public class OpenDocumentWidgetSettings : WidgetConfig
{
	/// <summary>
	/// The same OpenDocumentWidgetCommand type is used by OpenDocumentByTagWidgetSettings, so any
	/// new member added to the enum applies to both widgets.
	/// </summary>
	private OpenDocumentWidgetCommand _clickCommand;
	private OpenDocumentWidgetCaptionMode _captionMode;
	private String? _customCaption;

	[Display(Name = "Действие по нажатию левой кнопки мыши", Order = 1)]
	public OpenDocumentWidgetCommand ClickCommand
	{
		get => _clickCommand;
		set => SetPropertyValue(ref _clickCommand, value, nameof(ClickCommand));
	}

	[Display(Name = "Подпись к виджету", Order = 2)]
	public OpenDocumentWidgetCaptionMode CaptionMode
	{
		get => _captionMode;
		set => SetPropertyValue(ref _captionMode, value, nameof(CaptionMode));
	}

	[Display(Name = "Текст произвольной подписи", Order = 3)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	public OpenDocumentWidgetSettings()
	{
	}
}

/// <summary>
/// Настройки виджета "Открыть документ по тегу"
/// </summary>
public class OpenDocumentByTagWidgetSettings : WidgetConfig
{
	private OpenDocumentWidgetCommand _clickCommand;
	/// <summary>
	/// Only the caption mode has its own type here; the click command and the custom caption have
	/// the same types as in OpenDocumentWidgetSettings.
	/// </summary>
	private OpenDocumentByTagCaptionMode _captionMode;
	private String? _customCaption;

	[Display(Name = "Действие по выбору документа", Order = 1)]
	public OpenDocumentWidgetCommand ClickCommand
	{
		get => _clickCommand;
		set => SetPropertyValue(ref _clickCommand, value, nameof(ClickCommand));
	}

	[Display(Name = "Подпись к виджету", Order = 2)]
	public OpenDocumentByTagCaptionMode CaptionMode
	{
		get => _captionMode;
		set => SetPropertyValue(ref _captionMode, value, nameof(CaptionMode));
	}

	[Display(Name = "Текст произвольной подписи", Order = 3)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	public OpenDocumentByTagWidgetSettings()
	{
	}
}


/// <summary>
/// Настройки виджета "Профили интерфейса"
/// </summary>
public class UiProfilesWidgetSettings : WidgetConfig
{
	/// <summary>
	/// This class reuses OpenDocumentWidgetCaptionMode rather than a caption type of its own, so
	/// the profile widget offers the same caption choices as the open-document widget.
	/// </summary>
	private OpenDocumentWidgetCaptionMode _captionMode;
	private String? _customCaption;

	[Display(Name = "Подпись к виджету", Order = 1)]
	public OpenDocumentWidgetCaptionMode CaptionMode
	{
		get => _captionMode;
		set => SetPropertyValue(ref _captionMode, value, nameof(CaptionMode));
	}

	[Display(Name = "Текст произвольной подписи", Order = 2)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	public UiProfilesWidgetSettings()
	{
	}
}

/// <summary>
/// Настройки виджета "Карта"
/// </summary>
public class MapWidgetSettings : WidgetConfig
{
	/// <summary>
	/// Field initialisers run before the constructor and write the fields directly, so these
	/// starting values never pass through SetPropertyValue. The starting Zoom of 12 lies inside the
	/// 1 to 20 range declared below.
	/// </summary>
	private Int32 _zoom = 12;
	private Double _longitude = 60.4897988470061;
	private Double _latitude = 56.8329073098327;
	private String? _customCaption;

	[Display(Name = "Масштаб", Order = 1)]
	[Range(1, 20)]
	public Int32 Zoom
	{
		get => _zoom;
		set => SetPropertyValue(ref _zoom, value, nameof(Zoom));
	}

	[Display(Name = "Долгота", Order = 2)]
	public Double Longitude
	{
		get => _longitude;
		set => SetPropertyValue(ref _longitude, value, nameof(Longitude));
	}

	[Display(Name = "Широта", Order = 3)]
	public Double Latitude
	{
		get => _latitude;
		set => SetPropertyValue(ref _latitude, value, nameof(Latitude));
	}

	[Display(Name = "Текст подписи", Order = 4)]
	public String? CustomCaption
	{
		get => _customCaption;
		set => SetPropertyValue(ref _customCaption, value, nameof(CustomCaption));
	}

	public MapWidgetSettings()
	{

	}
}

/// <summary>
/// Настройки виджета "Открыть список документов"
/// </summary>
public class OpenDocumentCatalogWidgetSettings : WidgetConfig
{
	/// <summary>
	/// DocType has no starting value in the constructor, so it begins as the enum value 0, and the
	/// same holds for ClickCommand.
	/// </summary>
	private DocumentType _docType;
	private OpenDocumentCatalogWidgetCommand _clickCommand;

	[Display(Name = "Тип документов", Order = 1)]
	public DocumentType DocType
	{
		get => _docType;
		set => SetPropertyValue(ref _docType, value, nameof(DocType));
	}

	[Display(Name = "Действие по нажатию левой кнопки мыши", Order = 2)]
	public OpenDocumentCatalogWidgetCommand ClickCommand
	{
		get => _clickCommand;
		set => SetPropertyValue(ref _clickCommand, value, nameof(ClickCommand));
	}

	public OpenDocumentCatalogWidgetSettings()
	{
	}
}

/// <summary>
/// Настройки виджета "Группиовой график (я)"
/// </summary>
public class GroupGraphWidgetSettings
{
	/// <summary>
	/// Заголовок
	/// </summary>
	public String? Caption { get; set; }

	/// <summary>
	/// ИД электростанции
	/// </summary>
	public String? PowerStation {get; set;}

	/// <summary>
	/// Лист параметров
	/// </summary>
	public GroupGraphSettingsDto[] Items { get; set; }

	/// <summary>
	/// Список параметров вместе с ТИ
	/// </summary>
	public List<KeyValueParameter>? ParamList { get; set; } = null;

	/// <summary>
	/// Значение преопределения временного диапазона. 
	/// Устанявливается в графике, когда хотим выбрать временной диапазон для групп графиков. (сделано только для виджета RunningMachines)
	/// </summary>
	public ChartTimeSpan ChartTimeSpan { get; set; } = ChartTimeSpan.Today;
}
