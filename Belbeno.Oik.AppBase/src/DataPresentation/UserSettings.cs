/*
 * Holds the user's preference model and the widget option models that a property grid can edit,
 * plus helpers that turn stored choices into numbers, fonts and theme checks. Every settable
 * property stores into a private field through SetPropertyValue from its base class, passing its
 * own name via nameof. Each property's DataAnnotations Display attribute supplies the caption,
 * group and Order used to lay it out. UserSettings has no constructor, so a new instance starts
 * with false, zero, null and each enum's zero value until something assigns it, while the widget
 * classes set their defaults in constructors. The extension methods convert the frequency, font
 * and theme values into intervals, a FontFamily and light/dark tests.
 */
using System;
using System.Windows.Media;
using Tin.Core;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataPresentation
{
    // Параметры пользователя

    public class UserSettings : ModelBase
    {
        #region global

        /// <summary>
        /// Each setting pairs a private backing field with a public property whose setter hands the
        /// field by reference, together with the property name, to SetPropertyValue. Because nameof
        /// supplies that name, renaming the property keeps the string in step. GroupName puts these
        /// first seven settings, plus DialogCountMax, in the group "Общее", and Order sorts them
        /// within it.
        /// </summary>
        SettingsTheme _themeId;

        /// <summary>
        /// Order values are grouped in blocks: 1 to 7 and 50 here, 101 for documents, 201 to 216
        /// for the scheme, 251, then 301 to 303 and 401 to 408. A new setting should take a number
        /// inside its group's block so it lands next to its neighbours.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Тема", GroupName = "Общее", Order = 1)]
        public SettingsTheme ThemeId
        {
            get { return _themeId; }
            set { SetPropertyValue(ref _themeId, value, nameof(ThemeId)); }
        }


        AfterLoginPolicy _afterLoginPolicy;

        [System.ComponentModel.DataAnnotations.Display(Name = "При входе в систему", GroupName = "Общее", Order = 2)]
        public AfterLoginPolicy AfterLoginPolicy
        {
            get { return _afterLoginPolicy; }
            set { SetPropertyValue(ref _afterLoginPolicy, value, nameof(AfterLoginPolicy)); }
        }


        bool _useSound;

        [System.ComponentModel.DataAnnotations.Display(Name = "Воспроизводить звуки", GroupName = "Общее", Order = 3)]
        public bool UseSound
        {
            get { return _useSound; }
            set { SetPropertyValue(ref _useSound, value, nameof(UseSound)); }
        }


        SettingsToastType _toastTypeForLinux;

        [System.ComponentModel.DataAnnotations.Display(Name = "Всплывающие уведомления в ОС Linux", GroupName = "Общее", Order = 4)]
        public SettingsToastType ToastTypeForLinux
        {
            get { return _toastTypeForLinux; }
            set { SetPropertyValue(ref _toastTypeForLinux, value, nameof(ToastTypeForLinux)); }
        }


        /// <summary>
        /// GetFontFamily below turns the stored choice into an actual FontFamily. Any value outside
        /// its three named cases gives the Roboto font from the resource instance.
        /// </summary>
        SettingsGridFontFamily _gridFontFamily;

        [System.ComponentModel.DataAnnotations.Display(Name = "Шрифт в табличных данных", GroupName = "Общее", Order = 5)]
        public SettingsGridFontFamily GridFontFamily
        {
            get { return _gridFontFamily; }
            set { SetPropertyValue(ref _gridFontFamily, value, nameof(GridFontFamily)); }
        }


        /// <summary>
        /// This flag and the one after it cover base tables only. IsSchemeTmAddrVisible in the
        /// scheme group is a separate flag, so tables and scheme windows each have their own
        /// switch.
        /// </summary>
        bool _isTablesTmAddrVisible;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать адреса сигналов и измерений в таблицах базы", GroupName = "Общее", Order = 6)]
        public bool IsTablesTmAddrVisible
        {
            get { return _isTablesTmAddrVisible; }
            set { SetPropertyValue(ref _isTablesTmAddrVisible, value, nameof(IsTablesTmAddrVisible)); }
        }


        bool _isTablesTelecontrolFlagVisible;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать наличие источников ТУ у сигналов в таблицах базы", GroupName = "Общее", Order = 7)]
        public bool IsTablesTelecontrolFlagVisible
        {
            get { return _isTablesTelecontrolFlagVisible; }
            set { SetPropertyValue(ref _isTablesTelecontrolFlagVisible, value, nameof(IsTablesTelecontrolFlagVisible)); }
        }


        int _dialogCountMax;

        /// <summary>
        /// Presentation sets DevOnly and IsJohn on this property in addition to Display. Its Order
        /// of 50 leaves a gap after 7 within the same group.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Максимальная глубина вложенности немодальных диалогов", GroupName = "Общее", Order = 50)]
        [Presentation(DevOnly = true, IsJohn = true)]
        public int DialogCountMax // максимальное количество одновременно открываемых диалоговых окон (для немодальных диалогов)
        {
            get { return _dialogCountMax; }
            // The setter sets no bounds, so zero and negative numbers are stored as given, and a
            // new instance holds 0.
            set { SetPropertyValue(ref _dialogCountMax, value, nameof(DialogCountMax)); }
        }

        #endregion

        #region documents

        /// <summary>
        /// GroupName "Документы" makes this the only member of the documents section.
        /// </summary>
        SettingsDocumentsTagsOrder _documentsTagsOrder;

        [System.ComponentModel.DataAnnotations.Display(Name = "Сортировка тегов в каталоге документов", GroupName = "Документы", Order = 101)]
        public SettingsDocumentsTagsOrder DocumentsTagsOrder
        {
            get { return _documentsTagsOrder; }
            set { SetPropertyValue(ref _documentsTagsOrder, value, nameof(DocumentsTagsOrder)); }
        }

        #endregion

        #region scheme

        /// <summary>
        /// The first three scheme flags all carry Order 201, so Order alone does not settle their
        /// placement relative to one another.
        /// </summary>
        bool _isSchemeTmAddrVisible;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать адреса сигналов и измерений в окнах схемы", GroupName = "Схема", Order = 201)]
        public bool IsSchemeTmAddrVisible
        {
            get { return _isSchemeTmAddrVisible; }
            set { SetPropertyValue(ref _isSchemeTmAddrVisible, value, nameof(IsSchemeTmAddrVisible)); }
        }


        bool _isSchemeTmChangeTimeVisible;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать время сигналов и измерений в окнах схемы", GroupName = "Схема", Order = 201)]
        public bool IsSchemeTmChangeTimeVisible
        {
            get { return _isSchemeTmChangeTimeVisible; }
            set { SetPropertyValue(ref _isSchemeTmChangeTimeVisible, value, nameof(IsSchemeTmChangeTimeVisible)); }
        }


        bool _isSchemeTmValueFlagsCompactForm;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать состояние в окнах схемы компактно", GroupName = "Схема", Order = 201)]
        public bool IsSchemeTmValueFlagsCompactForm
        {
            get { return _isSchemeTmValueFlagsCompactForm; }
            set { SetPropertyValue(ref _isSchemeTmValueFlagsCompactForm, value, nameof(IsSchemeTmValueFlagsCompactForm)); }
        }


        bool _canSkipSwitchStatusManuallyConfirmation;

        [System.ComponentModel.DataAnnotations.Display(Name = "Переключать сигналы вручную без подтверждения", GroupName = "Схема", Order = 203)]
        public bool CanSkipSwitchStatusManuallyConfirmation
        {
            get { return _canSkipSwitchStatusManuallyConfirmation; }
            set { SetPropertyValue(ref _canSkipSwitchStatusManuallyConfirmation, value, nameof(CanSkipSwitchStatusManuallyConfirmation)); }
        }


        bool _leaveTmStatusWindowOpenAfterTelecontrol;

        [System.ComponentModel.DataAnnotations.Display(Name = "Оставлять окно К.А. открытым после выдачи команды ТУ", GroupName = "Схема", Order = 204)]
        public bool LeaveTmStatusWindowOpenAfterTelecontrol
        {
            get { return _leaveTmStatusWindowOpenAfterTelecontrol; }
            set { SetPropertyValue(ref _leaveTmStatusWindowOpenAfterTelecontrol, value, nameof(LeaveTmStatusWindowOpenAfterTelecontrol)); }
        }


        /// <summary>
        /// The scheme and SVG settings reuse two enums. SettingsTelemetryUpdateFrequency, converted
        /// by GetInterval, serves the current-data settings, and
        /// SettingsTelemetryInfoUpdateFrequency, converted by GetIntervalInMinutes, serves the Info
        /// settings.
        /// </summary>
        SettingsTelemetryUpdateFrequency _schemeTelemetryUpdateFrequency;

        [System.ComponentModel.DataAnnotations.Display(Name = "Частота обновления текущих данных оперативных схем", GroupName = "Схема", Order = 205)]
        public SettingsTelemetryUpdateFrequency SchemeTelemetryUpdateFrequency
        {
            get { return _schemeTelemetryUpdateFrequency; }
            set { SetPropertyValue(ref _schemeTelemetryUpdateFrequency, value, nameof(SchemeTelemetryUpdateFrequency)); }
        }


        /// <summary>
        /// An unassigned value is the enum's zero member. GetIntervalInMinutes returns 0 for
        /// anything other than Once1Minute and Once10Minutes.
        /// </summary>
        SettingsTelemetryInfoUpdateFrequency _schemeTelemetryInfoUpdateFrequency;

        [System.ComponentModel.DataAnnotations.Display(Name = "Частота обновления номенклатуры данных оперативных схем", GroupName = "Схема", Order = 206)]
        public SettingsTelemetryInfoUpdateFrequency SchemeTelemetryInfoUpdateFrequency
        {
            get { return _schemeTelemetryInfoUpdateFrequency; }
            set { SetPropertyValue(ref _schemeTelemetryInfoUpdateFrequency, value, nameof(SchemeTelemetryInfoUpdateFrequency)); }
        }


        SettingsTelemetryUpdateFrequency _svgTelemetryUpdateFrequency;

        [System.ComponentModel.DataAnnotations.Display(Name = "Частота обновления текущих данных SVG", GroupName = "Схема", Order = 207)]
        public SettingsTelemetryUpdateFrequency SvgTelemetryUpdateFrequency
        {
            get { return _svgTelemetryUpdateFrequency; }
            set { SetPropertyValue(ref _svgTelemetryUpdateFrequency, value, nameof(SvgTelemetryUpdateFrequency)); }
        }


        SettingsTelemetryInfoUpdateFrequency _svgTelemetryInfoUpdateFrequency;

        [System.ComponentModel.DataAnnotations.Display(Name = "Частота обновления номенклатуры данных SVG", GroupName = "Схема", Order = 208)]
        public SettingsTelemetryInfoUpdateFrequency SvgTelemetryInfoUpdateFrequency
        {
            get { return _svgTelemetryInfoUpdateFrequency; }
            set { SetPropertyValue(ref _svgTelemetryInfoUpdateFrequency, value, nameof(SvgTelemetryInfoUpdateFrequency)); }
        }


        /// <summary>
        /// This deferred-loading flag is independent of the frequency enums above, and a new
        /// instance has it off.
        /// </summary>
        bool _isSchemeDeferredTelemetryInfoUpdate;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отложенная загрузка номенклатуры данных схем", GroupName = "Схема", Order = 209)]
        public bool IsSchemeDeferredTelemetryInfoUpdate
        {
            get { return _isSchemeDeferredTelemetryInfoUpdate; }
            set { SetPropertyValue(ref _isSchemeDeferredTelemetryInfoUpdate, value, nameof(IsSchemeDeferredTelemetryInfoUpdate)); }
        }


        bool _preferSvgPerformanceOverQuality;

        [System.ComponentModel.DataAnnotations.Display(Name = "Предпочитать производительность SVG качеству отрисовки", GroupName = "Схема", Order = 210)]
        public bool PreferSvgPerformanceOverQuality
        {
            get { return _preferSvgPerformanceOverQuality; }
            set { SetPropertyValue(ref _preferSvgPerformanceOverQuality, value, nameof(PreferSvgPerformanceOverQuality)); }
        }


        bool _isSchemeNavigatorVisibleByDefault;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать навигатор схемы по умолчанию", GroupName = "Схема", Order = 211)]
        public bool IsSchemeNavigatorVisibleByDefault
        {
            get { return _isSchemeNavigatorVisibleByDefault; }
            set { SetPropertyValue(ref _isSchemeNavigatorVisibleByDefault, value, nameof(IsSchemeNavigatorVisibleByDefault)); }
        }


        SettingsCornerLocation _schemeNavigatorLocation;

        [System.ComponentModel.DataAnnotations.Display(Name = "Местоположение навигатора схемы", GroupName = "Схема", Order = 212)]
        public SettingsCornerLocation SchemeNavigatorLocation
        {
            get { return _schemeNavigatorLocation; }
            set { SetPropertyValue(ref _schemeNavigatorLocation, value, nameof(SchemeNavigatorLocation)); }
        }


        /// <summary>
        /// Width and height are plain ints that start at 0, and the setters place no bounds on
        /// them.
        /// </summary>
        int _schemeNavigatorMaxWidth;

        [System.ComponentModel.DataAnnotations.Display(Name = "Максимальная ширина навигатора схемы", GroupName = "Схема", Order = 213)]
        public int SchemeNavigatorMaxWidth
        {
            get { return _schemeNavigatorMaxWidth; }
            set { SetPropertyValue(ref _schemeNavigatorMaxWidth, value, nameof(SchemeNavigatorMaxWidth)); }
        }


        int _schemeNavigatorMaxHeight;

        [System.ComponentModel.DataAnnotations.Display(Name = "Максимальная высота навигатора схемы", GroupName = "Схема", Order = 214)]
        public int SchemeNavigatorMaxHeight
        {
            get { return _schemeNavigatorMaxHeight; }
            set { SetPropertyValue(ref _schemeNavigatorMaxHeight, value, nameof(SchemeNavigatorMaxHeight)); }
        }


        /// <summary>
        /// The command text and its title are two independent strings, both null until assigned.
        /// Setting one does not require or change the other.
        /// </summary>
        string _schemeOpenPngCustomCommandText;

        [System.ComponentModel.DataAnnotations.Display(Name = "Команда открыть PNG-файл схемы", GroupName = "Схема", Order = 215)]
        public string SchemeOpenPngCustomCommandText
        {
            get { return _schemeOpenPngCustomCommandText; }
            set { SetPropertyValue(ref _schemeOpenPngCustomCommandText, value, nameof(SchemeOpenPngCustomCommandText)); }
        }


        string _schemeOpenPngCustomCommandTitle;

        [System.ComponentModel.DataAnnotations.Display(Name = "Подпись к команде открыть PNG-файл схемы", GroupName = "Схема", Order = 216)]
        public string SchemeOpenPngCustomCommandTitle
        {
            get { return _schemeOpenPngCustomCommandTitle; }
            set { SetPropertyValue(ref _schemeOpenPngCustomCommandTitle, value, nameof(SchemeOpenPngCustomCommandTitle)); }
        }

        #endregion

        #region documents calc

        /// <summary>
        /// This is the only member of the group "Дорасчет документов", at Order 251 between the
        /// scheme and Excel blocks.
        /// </summary>
        bool _isCalcScriptLogAllowed;

        [System.ComponentModel.DataAnnotations.Display(Name = "Вести журнал скрипта дорасчета документов", GroupName = "Дорасчет документов", Order = 251)]
        public bool IsCalcScriptLogAllowed
        {
            get { return _isCalcScriptLogAllowed; }
            set { SetPropertyValue(ref _isCalcScriptLogAllowed, value, nameof(IsCalcScriptLogAllowed)); }
        }

        #endregion

        #region Excel

        /// <summary>
        /// Per the Display caption, 0 means no limit. That is also what a new instance holds, since
        /// no constructor sets this field.
        /// </summary>
        int _excelVisibleColumnsCount;

        [System.ComponentModel.DataAnnotations.Display(Name = "Видимое количество столбцов в Excel (0 - без ограничений)", GroupName = "Сводные панели Excel", Order = 301)]
        public int ExcelVisibleColumnsCount
        {
            get { return _excelVisibleColumnsCount; }
            set { SetPropertyValue(ref _excelVisibleColumnsCount, value, nameof(ExcelVisibleColumnsCount)); }
        }


        int _excelVisibleRowsCount;

        [System.ComponentModel.DataAnnotations.Display(Name = "Видимое количество строк в Excel (0 - без ограничений)", GroupName = "Сводные панели Excel", Order = 302)]
        public int ExcelVisibleRowsCount
        {
            get { return _excelVisibleRowsCount; }
            set { SetPropertyValue(ref _excelVisibleRowsCount, value, nameof(ExcelVisibleRowsCount)); }
        }


        /// <summary>
        /// This uses the same enum as the scheme and SVG current-data frequencies, so GetInterval
        /// converts it the same way; for example, Once10Seconds gives 10000.
        /// </summary>
        SettingsTelemetryUpdateFrequency _excelDashboardTelemetryUpdateFrequency;

        [System.ComponentModel.DataAnnotations.Display(Name = "Частота обновления данных сводных панелей Excel", GroupName = "Сводные панели Excel", Order = 303)]
        public SettingsTelemetryUpdateFrequency ExcelDashboardTelemetryUpdateFrequency
        {
            get { return _excelDashboardTelemetryUpdateFrequency; }
            set { SetPropertyValue(ref _excelDashboardTelemetryUpdateFrequency, value, nameof(ExcelDashboardTelemetryUpdateFrequency)); }
        }


        #endregion

        #region Monitors

        /// <summary>
        /// The alert flags are independent bools, each false on a new instance, and any combination
        /// of them can be stored.
        /// </summary>
        bool _alertsAutoOpen;

        [System.ComponentModel.DataAnnotations.Display(Name = "Автоматически открывать монитор тревог при новой аварии", GroupName = "Тревоги и события", Order = 401)]
        public bool AlertsAutoOpen
        {
            get { return _alertsAutoOpen; }
            set { SetPropertyValue(ref _alertsAutoOpen, value, nameof(AlertsAutoOpen)); }
        }


        bool _alertsAutoFilter;

        [System.ComponentModel.DataAnnotations.Display(Name = "Автоматически фильтровать монитор тревог при новой аварии", GroupName = "Тревоги и события", Order = 402)]
        public bool AlertsAutoFilter
        {
            get { return _alertsAutoFilter; }
            set { SetPropertyValue(ref _alertsAutoFilter, value, nameof(AlertsAutoFilter)); }
        }


        bool _alertsAutoOpenMainScheme;

        [System.ComponentModel.DataAnnotations.Display(Name = "Автоматически открывать главную схему при новой аварии", GroupName = "Тревоги и события", Order = 403)]
        public bool AlertsAutoOpenMainScheme
        {
            get { return _alertsAutoOpenMainScheme; }
            set { SetPropertyValue(ref _alertsAutoOpenMainScheme, value, nameof(AlertsAutoOpenMainScheme)); }
        }


        bool _alertsEventsAutoScroll;

        [System.ComponentModel.DataAnnotations.Display(Name = "Автоматически прокручивать монитор тревог/событий", GroupName = "Тревоги и события", Order = 404)]
        public bool AlertsEventsAutoScroll
        {
            get { return _alertsEventsAutoScroll; }
            set { SetPropertyValue(ref _alertsEventsAutoScroll, value, nameof(AlertsEventsAutoScroll)); }
        }


        SettingsMonitorEventCountMax _monitorEventCountMax;

        [System.ComponentModel.DataAnnotations.Display(Name = "Максимальное количество строк в мониторе событий", GroupName = "Тревоги и события", Order = 405)]
        public SettingsMonitorEventCountMax MonitorEventCountMax
        {
            get { return _monitorEventCountMax; }
            set { SetPropertyValue(ref _monitorEventCountMax, value, nameof(MonitorEventCountMax)); }
        }


        SettingsMonitorEventPreloadRecent _monitorEventPreloadRecent;

        [System.ComponentModel.DataAnnotations.Display(Name = "Загружать ряд предыдущих событий при входе в систему", GroupName = "Тревоги и события", Order = 406)]
        public SettingsMonitorEventPreloadRecent MonitorEventPreloadRecent
        {
            get { return _monitorEventPreloadRecent; }
            set { SetPropertyValue(ref _monitorEventPreloadRecent, value, nameof(MonitorEventPreloadRecent)); }
        }


        bool _alertsAskForTmTagBlockReason;

        [System.ComponentModel.DataAnnotations.Display(Name = "Запрашивать причину блокировки новых тревог и событий", GroupName = "Тревоги и события", Order = 407)]
        public bool AlertsAskForTmTagBlockReason
        {
            get { return _alertsAskForTmTagBlockReason; }
            set { SetPropertyValue(ref _alertsAskForTmTagBlockReason, value, nameof(AlertsAskForTmTagBlockReason)); }
        }


        /// <summary>
        /// This is the last setting, at Order 408 in the group "Тревоги и события"; a new entry
        /// here would follow at 409.
        /// </summary>
        SettingsEventsArchiveDefaultStartTime _eventsArchiveDefaultStartTime;

        [System.ComponentModel.DataAnnotations.Display(Name = "Начальное время фильтра архива событий по умолчанию", GroupName = "Тревоги и события", Order = 408)]
        public SettingsEventsArchiveDefaultStartTime EventsArchiveDefaultStartTime
        {
            get { return _eventsArchiveDefaultStartTime; }
            set { SetPropertyValue(ref _eventsArchiveDefaultStartTime, value, nameof(EventsArchiveDefaultStartTime)); }
        }

        #endregion
    }

    #region extensions

    public static class UserSettingsExtensions
    {
/// <summary>
/// The result is a thousand times the seconds in the member name, i.e. a millisecond count:
/// Once2Seconds gives 2000, Once5Seconds 5000 and Once10Seconds 10000. Any other value, including
/// other members and undefined numbers cast to the type, falls to the default of 1000.
/// </summary>
public static int GetInterval(this SettingsTelemetryUpdateFrequency frequency)
{
switch (frequency)
{
    case SettingsTelemetryUpdateFrequency.Once2Seconds: return 2000;
    case SettingsTelemetryUpdateFrequency.Once5Seconds: return 5000;
    case SettingsTelemetryUpdateFrequency.Once10Seconds: return 10000;
    default: return 1000;

}
}
        
/// <summary>
/// The result is the minute count named in the member: Once1Minute gives 1 and Once10Minutes gives
/// 10. Every other value, defined or not, gives 0, so an unknown choice yields 0 rather than an
/// exception.
/// </summary>
public static int GetIntervalInMinutes(this SettingsTelemetryInfoUpdateFrequency frequency)
{
switch (frequency)
{
    case SettingsTelemetryInfoUpdateFrequency.Once1Minute: return 1;
    case SettingsTelemetryInfoUpdateFrequency.Once10Minutes: return 10;
    default: return 0;
}
}
        
/// <summary>
/// This picks one of the FontFamily objects held on Resources.ArInstance. RobotoMono, Consolas and
/// CourierNew map to their own fonts, and every other value, including undefined ones, returns
/// FontRoboto. The property is read on each call, not cached here.
/// </summary>
public static FontFamily GetFontFamily(this SettingsGridFontFamily family)
{
switch (family)
{
    case SettingsGridFontFamily.RobotoMono: return Resources.ArInstance.FontRobotoMono;
    case SettingsGridFontFamily.Consolas: return Resources.ArInstance.FontConsolas;
    case SettingsGridFontFamily.CourierNew: return Resources.ArInstance.FontCourierNew;
    default: return Resources.ArInstance.FontRoboto;
}
}

/// <summary>
/// This is true only when the value equals a named member of SettingsTheme; a number cast to the
/// enum with no matching name returns false.
/// </summary>
public static bool IsValid(this SettingsTheme theme) => Enum.IsDefined(typeof(SettingsTheme), theme);
        
/// <summary>
/// Exactly two members count as light: Light and LightGrayHighContrast.
/// </summary>
public static bool IsLightSubset(this SettingsTheme theme) => theme == SettingsTheme.Light || theme == SettingsTheme.LightGrayHighContrast;

/// <summary>
/// This is the negation of IsLightSubset, so every other value counts as dark, including one for
/// which IsValid is false. Call IsValid first when an undefined theme must be told apart from a
/// real dark one.
/// </summary>
public static bool IsDarkSubset(this SettingsTheme theme) => IsLightSubset(theme) == false;
    }

    #endregion // extensions

    #region VarKeyPresentation

    // Класс переменной, содержащий дополнительные сведения для отображения

    public class VarKeyPresentation : ModelBase
    {
/// <summary>
/// Key, Name and Hint are get-only and assigned only by the constructors, so an instance's values
/// stay fixed after creation.
/// </summary>
public VarKey Key { get; }

public string Name { get; }

public string Hint { get; }
       
/// <summary>
/// Hint is left null; a caller that needs a hint uses the three-argument overload.
/// </summary>
public VarKeyPresentation(VarKey key, string name)
{
    Key = key;

    Name = name;
}
        
/// <summary>
/// This chains to the two-argument constructor so Key and Name are assigned there first, then sets
/// Hint. Neither constructor checks its arguments for null.
/// </summary>
public VarKeyPresentation(VarKey key, string name, string hint)
: this(key, name)
{
    Hint = hint;
}        
    }

    #endregion // VarKeyPresentation

    #region WidgetConfig    

    // Базовый класс параметров настройки виджета
    
    public class WidgetConfig : LightModel
    {
    }

    // Параметры настройки виджета состояния сигнала

    public class TmStatusWidgetSettings : WidgetConfig
    {
        #region public properties

        /// <summary>
        /// The widget settings store into private fields through SetPropertyValue in the same way
        /// as UserSettings. Their Display attributes carry no GroupName, so Order alone arranges
        /// them.
        /// </summary>
        TmStatusWidgetClickCommand _clickCommand;

        [System.ComponentModel.DataAnnotations.Display(Name = "Действие по нажатию левой кнопки мыши", Order = 1)]
        public TmStatusWidgetClickCommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetPropertyValue(ref _clickCommand, value, nameof(ClickCommand)); }
        }


        TmTagWidgetCaptionMode _captionMode;

        [System.ComponentModel.DataAnnotations.Display(Name = "Подпись к сигналу", Order = 2)]
        public TmTagWidgetCaptionMode CaptionMode
        {
            get { return _captionMode; }
            set { SetPropertyValue(ref _captionMode, value, nameof(CaptionMode)); }
        }


        /// <summary>
        /// The constructor does not set CustomCaption, so it stays null until assigned, whatever
        /// CaptionMode holds.
        /// </summary>
        string _customCaption;

        [System.ComponentModel.DataAnnotations.Display(Name = "Текст произвольной подписи", Order = 3)]
        public string CustomCaption
        {
            get { return _customCaption; }
            set { SetPropertyValue(ref _customCaption, value, nameof(CustomCaption)); }
        }


        TmTagWidgetFontSize _fontSize;

        [System.ComponentModel.DataAnnotations.Display(Name = "Размер шрифта", Order = 4)]
        public TmTagWidgetFontSize FontSize
        {
            get { return _fontSize; }
            set { SetPropertyValue(ref _fontSize, value, nameof(FontSize)); }
        }

        #endregion
        
        /// <summary>
        /// Defaults are assigned through the public setters, so each goes through SetPropertyValue
        /// just as a later edit would; CustomCaption is left null.
        /// </summary>
        public TmStatusWidgetSettings()
        {
            CaptionMode = TmTagWidgetCaptionMode.None;

            ClickCommand = TmStatusWidgetClickCommand.None;

            FontSize = TmTagWidgetFontSize.Regular;
        }
    }

    // Параметры настройки виджета состояния/индикатора сигнала

    public class TmStatusIndicatorWidgetSettings : TmStatusWidgetSettings
    {
        #region public properties

        /// <summary>
        /// Editor names RadColorPicker and its SelectedColor property as the editor for this Color
        /// in the Telerik property grid. Orders 5 and 6 continue after the base class's 1 to 4.
        /// </summary>
        Color _colorOn;

        [System.ComponentModel.DataAnnotations.Display(Name = "Цвет вкл", Order = 5)]
        [Editor(typeof(RadColorPicker), nameof(RadColorPicker.SelectedColor))]
        public Color ColorOn
        {
            get { return _colorOn; }
            set { SetPropertyValue(ref _colorOn, value, nameof(ColorOn)); }
        }


        Color _colorOff;

        [System.ComponentModel.DataAnnotations.Display(Name = "Цвет откл", Order = 6)]
        [Editor(typeof(RadColorPicker), nameof(RadColorPicker.SelectedColor))]
        public Color ColorOff
        {
            get { return _colorOff; }
            set { SetPropertyValue(ref _colorOff, value, nameof(ColorOff)); }
        }

        #endregion
        
        /// <summary>
        /// The base constructor runs first and sets caption mode, click command and font size; this
        /// one then adds the two colors. Color.FromRgb gives fully opaque colors with alpha 255.
        /// </summary>
        public TmStatusIndicatorWidgetSettings()
        {
            ColorOn = Color.FromRgb(76, 175, 80);

            ColorOff = Color.FromRgb(244, 67, 54);
        }
    }

    // Параметры настройки виджета аналогового измерения

    public class TmAnalogWidgetSettings : WidgetConfig
    {
        #region public properties

        /// <summary>
        /// Only the click command is shared by the analog widgets. TmAnalogTextWidgetSettings
        /// continues Order from 2, and TmAnalogMinMaxWidgetSettings uses 3 and 4.
        /// </summary>
        TmAnalogWidgetClickCommand _clickCommand;

        [System.ComponentModel.DataAnnotations.Display(Name = "Действие по нажатию левой кнопки мыши", Order = 1)]
        public TmAnalogWidgetClickCommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetPropertyValue(ref _clickCommand, value, nameof(ClickCommand)); }
        }

        #endregion
        
        /// <summary>
        /// This sets the click command to None, and derived constructors run after it, adding their
        /// own defaults.
        /// </summary>
        public TmAnalogWidgetSettings()
        {
            ClickCommand = TmAnalogWidgetClickCommand.None;
        }
    }

    // Параметры настройки виджета текущего значения аналогового измерения

    public class TmAnalogTextWidgetSettings : TmAnalogWidgetSettings
    {
        #region public properties

        /// <summary>
        /// This class declares its own FontSize, CaptionMode and CustomCaption because its
        /// hierarchy splits from TmStatusWidgetSettings at WidgetConfig, so nothing is inherited
        /// from there.
        /// </summary>
        TmTagWidgetFontSize _fontSize;

        [System.ComponentModel.DataAnnotations.Display(Name = "Размер шрифта", Order = 2)]
        public TmTagWidgetFontSize FontSize
        {
            get { return _fontSize; }
            set { SetPropertyValue(ref _fontSize, value, nameof(FontSize)); }
        }


        bool _displayUnit;

        [System.ComponentModel.DataAnnotations.Display(Name = "Отображать единицу измерения", Order = 3)]
        public bool DisplayUnit
        {
            get { return _displayUnit; }
            set { SetPropertyValue(ref _displayUnit, value, nameof(DisplayUnit)); }
        }


        TmTagWidgetCaptionMode _captionMode;

        [System.ComponentModel.DataAnnotations.Display(Name = "Подпись к измерению", Order = 4)]
        public TmTagWidgetCaptionMode CaptionMode
        {
            get { return _captionMode; }
            set { SetPropertyValue(ref _captionMode, value, nameof(CaptionMode)); }
        }


        string _customCaption;

        [System.ComponentModel.DataAnnotations.Display(Name = "Текст произвольной подписи", Order = 5)]
        public string CustomCaption
        {
            get { return _customCaption; }
            set { SetPropertyValue(ref _customCaption, value, nameof(CustomCaption)); }
        }

        #endregion

        /// <summary>
        /// This runs after TmAnalogWidgetSettings has set ClickCommand, then turns DisplayUnit on,
        /// since a bool would otherwise start false. CustomCaption stays null.
        /// </summary>
        public TmAnalogTextWidgetSettings()
        {
            DisplayUnit = true;

            CaptionMode = TmTagWidgetCaptionMode.None;

            FontSize = TmTagWidgetFontSize.Regular;
        }
    }

    // Параметры настройки виджета гистограммы минимума/максимума измерения

    public class TmAnalogMinMaxWidgetSettings : TmAnalogWidgetSettings
    {
        #region public properties

        /// <summary>
        /// MinValue and MaxValue are nullable and start null, since this class has no constructor
        /// of its own; each is set independently of the other.
        /// </summary>
        float? _minValue;

        [System.ComponentModel.DataAnnotations.Display(Name = "Значение точки минимума", Order = 3)]
        public float? MinValue
        {
            get { return _minValue; }
            set { SetPropertyValue(ref _minValue, value, nameof(MinValue)); }
        }


        float? _maxValue;

        [System.ComponentModel.DataAnnotations.Display(Name = "Значение точки максимума", Order = 4)]
        public float? MaxValue
        {
            get { return _maxValue; }
            set { SetPropertyValue(ref _maxValue, value, nameof(MaxValue)); }
        }

        #endregion
    }

    // Параметры настройки виджета кнопки ТУ
    
    public class TmTelecontrolWidgetSettings : WidgetConfig
    {
        #region public properties

        /// <summary>
        /// The telecontrol widget derives directly from WidgetConfig and carries its own copies of
        /// caption and font size.
        /// </summary>
        TmTelecontrolWidgetCommand _telecontrolCommand;

        [System.ComponentModel.DataAnnotations.Display(Name = "Действие по нажатию левой кнопки мыши", Order = 1)]
        public TmTelecontrolWidgetCommand TelecontrolCommand
        {
            get { return _telecontrolCommand; }
            set { SetPropertyValue(ref _telecontrolCommand, value, nameof(TelecontrolCommand)); }
        }


        bool _requireConfirmation;

        [System.ComponentModel.DataAnnotations.Display(Name = "Требовать подтверждение команды", Order = 2)]
        public bool RequireConfirmation
        {
            get { return _requireConfirmation; }
            set { SetPropertyValue(ref _requireConfirmation, value, nameof(RequireConfirmation)); }
        }


        string _customCaption;

        [System.ComponentModel.DataAnnotations.Display(Name = "Произвольная подпись", Order = 3)]
        public string CustomCaption
        {
            get { return _customCaption; }
            set { SetPropertyValue(ref _customCaption, value, nameof(CustomCaption)); }
        }


        TmTagWidgetFontSize _fontSize;

        [System.ComponentModel.DataAnnotations.Display(Name = "Размер шрифта", Order = 4)]
        public TmTagWidgetFontSize FontSize
        {
            get { return _fontSize; }
            set { SetPropertyValue(ref _fontSize, value, nameof(FontSize)); }
        }

        #endregion
        
        /// <summary>
        /// Unlike the other widget constructors, this one picks Switch as the command rather than
        /// None and turns RequireConfirmation on. CustomCaption stays null.
        /// </summary>
        public TmTelecontrolWidgetSettings()
        {
            TelecontrolCommand = TmTelecontrolWidgetCommand.Switch;
            
            RequireConfirmation = true;
            
            FontSize = TmTagWidgetFontSize.Regular;
        }
    }

    #endregion // WidgetConfig
}
