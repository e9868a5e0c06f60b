/*
 * Holds the application-wide settings that a Telerik property grid edits. Each public property
 * wraps one private field: the getter returns the field, and the setter passes the field by
 * reference to SetPropertyValue, which is inherited from ModelBase. DataAnnotations Display
 * attributes give each entry its Russian label, its group (general, scheme marks, posters, scheme,
 * scheme elements, Excel panels, documents, map) and its Order within that group. Editor
 * attributes switch the Color entries to a RadColorPicker. No setter validates or clamps a value,
 * no field has an initializer, and no property reads another, so every setting can be changed
 * independently of the rest.
 */
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Native;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Tin.Core;

// ReSharper disable once CheckNamespace
namespace AppBaseNs.DataPresentation;

/// <summary>
/// Параметры приложения.
/// </summary>
public class AppSettings : ModelBase
{
    #region Field dependency properties

    /// <summary>
    /// Each field below backs exactly one public property. No field is initialized, so a new
    /// instance holds false, 0, null, default(Color) or an enum's zero value until something
    /// assigns it. Writes reach these fields only through SetPropertyValue in the matching setter.
    /// </summary>
    private bool _isSoundSuspensionDisabled;
    private bool _schemeMarkOperLockIsVisible;
    private SettingsSchemeMarkOperLockStatus _schemeMarkOperLockStatus;
    private bool _schemeMarkEmergencyDelockIsVisible;
    private bool _schemeMarkManuallySetIsVisible;
    private bool _schemeMarkManuallyBlockedIsVisible;
    /// <summary>
    /// This name repeats "Provider" and does not match its property,
    /// SchemeMarkHasTmProviderIsVisible. A search for the backing field by property name must use
    /// this exact spelling.
    /// </summary>
    private bool _schemeMarkHasTmProviderProviderIsVisible;
    private bool _schemeMarkAbnormalIsVisible;
    private bool _schemeMarkNormalOffForGroundingIsVisible;
    private bool _schemeMarkNormalOffForNonGroundingIsVisible;
    private bool _schemeMarkUnreliableStatusIsVisible;
    private bool _schemeMarkAnalogManuallySetIsVisible;
    private bool _schemeMarkAnalogHasTmProviderIsVisible;
    /// <summary>
    /// Enum-typed settings like this one start at the enum member whose underlying value is zero,
    /// whatever that member is called, because this class assigns nothing at construction.
    /// </summary>
    private SettingsSchemeMarksScale _schemeMarksScale;
    private SettingsSchemeUnackedStyle _schemeUnackedStyle;
    private bool _isSchemeGroundIndexVisible;
    private bool _isSchemeGroundIndexObligatoryUnique;
    private bool _isSchemeGroundAndGapAllowedForSwitches;
    private bool _isSchemeGroundAllowedForCustomElements;
    private bool _isSchemeGroundAndGapVisibleInList;
    private SettingsSchemeStartupLocation _schemeStartupLocation;
    /// <summary>
    /// The four scale limits are floats with no initializer. A new instance therefore has 0f for
    /// every minimum and maximum, not the 0.05 and 4 quoted in the Display names of their
    /// properties.
    /// </summary>
    private float _schemeMinScale;
    private float _schemeMaxScale;
    private float _svgMinScale;
    private float _svgMaxScale;
    private SettingsSchemeFont _schemeFont;
    private bool _useSchemeBoldValues;
    private SettingsSchemeAnalogColorImportance _useSchemeRedValueImportance;
    private SettingsSchemeAnalogColorImportance _useSchemeYellowValueImportance;
    private bool _schemeAddTimestampToStream;
    private bool _isInputBreakerSwitchVisible;
    private bool _isSetTmTagBackdateVisible;
    private SettingsSchemeBreakerStyle _schemeBreakerOilStyle;
    private SettingsSchemeBreakerStyle _schemeBreakerVacuumStyle;
    private SettingsSchemeBreakerStyle _schemeBreakerAirStyle;
    private SettingsSchemeBreakerStyle _schemeBreakerCf6Style;
    private SettingsSchemeDisconnectorStyle _schemeDisconnectorStyle;
    private SettingsSchemeDisconnectorStyle _schemeDisconnectorRegimeStyle;
    private SettingsSchemeFuseDisconnectorStyle _schemeFuseDisconnectorStyle;
    private SettingsSchemeGroundDisconnectorStyle _schemeGroundDisconnectorStyle;
    private SettingsSchemeLoadBreakerStyle _schemeLoadBreakerStyle;
    private SettingsSchemeLoadBreakerStyle _schemeLoadBreakerRegimeStyle;
    private SettingsSchemeDrawoutStyle _schemeDrawoutStyle;
    private SettingsSchemeValveStyle _schemeValveStyle;
    /// <summary>
    /// Line weights are plain ints. Nothing in this class keeps them positive or inside a range, so
    /// a zero or negative weight is stored exactly as given.
    /// </summary>
    private int _schemeJunctionWeight;
    private int _schemeBusBarWeight;
    private int _schemeCableLineWeight;
    private int _schemeAirLineWeight;
    private int _schemeCommunicationLineWeight;
    private int _schemePipeLineWeight;
    private int _schemeTransformerWeight;
    private int _schemeEquipmentWeight;
    private int _schemeDeviceWeight;
    private SettingsSchemeLineStyle _schemeAirLineStyle;
    private SettingsSchemeLineStyle _schemeCableLineStyle;
    private SettingsSchemeLineStyle _schemeCommunicationLineStyle;
    private SettingsSchemePointBusBarStyle _schemePointBusBarStyle;
    private SettingsExcelColorHighlightType _useExcelStatusColors;
    /// <summary>
    /// System.Windows.Media.Color is a struct, so these colors start as default(Color). In that
    /// value alpha, red, green and blue are all 0, which is fully transparent, until a color is
    /// assigned.
    /// </summary>
    private Color _colorExcelStatusOn;
    private Color _colorExcelStatusOff;
    private Color _colorExcelStatusUnreliable;
    private SettingsExcelColorHighlightType _useExcelAnalogColors;
    private Color _colorExcelAnalogUnreliable;
    private Color _colorExcelAnalogAlarmAlert;
    private Color _colorExcelAnalogAlarmWarning;
    private bool _canSkipDocumentDeleteConfirmation;
    /// <summary>
    /// The Display names label MapId and ShowDeprecatedMap as deprecated. Even so, both remain
    /// ordinary read-write settings with their own backing fields.
    /// </summary>
    private int _mapId;
    private bool _showDeprecatedMap;
    /// <summary>
    /// The three URL template strings are reference types with no initializer, so they are null on
    /// a new instance. Their setters accept null or empty strings without complaint.
    /// </summary>
    private string _mapTileUrlFormat;
    private string _mapGeocodeUrlFormat;
    private string _mapReverseGeocodeUrlFormat;
    private int _mapMinZoomLevel;
    private int _mapMaxZoomLevel;
    private bool _mapKeepZoomWhenFocusing;
    private bool _mapUseClustering;
    private int _mapClusteringMaxZoomLevel;
    private SettingsMapLayersOrder _mapLayersOrder;
    private bool _mapUseLineAreaToHighlight;
    private SettingsMapCopyright _mapCopyright;

    #endregion Field dependency properties

    #region Public properties

    /// <summary>
    /// Запретить пользователям отключать воспроизведение звуков
    /// </summary>
    [Display(Name = "Запретить пользователям отключать воспроизведение звуков", GroupName = "Общее", Order = 1)]
    public bool IsSoundSuspensionDisabled
    {
        // The Telerik property grid takes its label, group heading and sort position from Display.
        // When the grid is grouped, Order sorts entries only within the same GroupName, so Order =
        // 1 here does not compete with Order = 1 in another group.
        get => _isSoundSuspensionDisabled;
        // SetPropertyValue receives the field by ref, which lets ModelBase write the new value
        // into this very field. The assignment happens there, not here. Replacing the call with a
        // direct field write would bypass whatever ModelBase does around the change.
        set => SetPropertyValue(ref _isSoundSuspensionDisabled, value);
    }

    /// <summary>
    /// Отображать значок ОБР на К.А.
    /// </summary>
    [Display(Name = "Отображать значок ОБР на К.А.", GroupName = "Значки на элементах схемы", Order = 1)]
    public bool SchemeMarkOperLockIsVisible
    {
        // This flag and SchemeMarkOperLockStatus below are separate settings. The chosen status
        // stays stored while the mark is hidden, so turning visibility back on brings back the
        // earlier status.
        get => _schemeMarkOperLockIsVisible;
        set => SetPropertyValue(ref _schemeMarkOperLockIsVisible, value);
    }

    /// <summary>
    /// Состояние сигнала ОБР для отображения значка
    /// </summary>
    [Display(Name = "Состояние сигнала ОБР для отображения значка", GroupName = "Значки на элементах схемы", Order = 2)]
    public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus
    {
        // Order = 2 places the status right after the visibility flag (Order = 1) in the same
        // group, so the two settings appear side by side.
        get => _schemeMarkOperLockStatus;
        set => SetPropertyValue(ref _schemeMarkOperLockStatus, value);
    }

    /// <summary>
    /// Отображать значок аварийного деблокирования на К.А.
    /// </summary>
    [Display(Name = "Отображать значок аварийного деблокирования на К.А.", GroupName = "Значки на элементах схемы", Order = 3)]
    public bool SchemeMarkEmergencyDelockIsVisible
    {
        // Like the other mark flags, this is an independent bool. Enabling the emergency-delock
        // mark neither needs nor changes the operational-lock settings above it.
        get => _schemeMarkEmergencyDelockIsVisible;
        set => SetPropertyValue(ref _schemeMarkEmergencyDelockIsVisible, value);
    }

    /// <summary>
    /// Отображать значок ручной установки на К.А.
    /// </summary>
    [Display(Name = "Отображать значок ручной установки на К.А.", GroupName = "Значки на элементах схемы", Order = 4)]
    public bool SchemeMarkManuallySetIsVisible
    {
        // The manual-set mark for switching devices and the one for measurements
        // (SchemeMarkAnalogManuallySetIsVisible) are separate fields, so each can be shown or
        // hidden on its own.
        get => _schemeMarkManuallySetIsVisible;
        set => SetPropertyValue(ref _schemeMarkManuallySetIsVisible, value);
    }

    /// <summary>
    /// Отображать значок ручной блокировки на К.А.
    /// </summary>
    [Display(Name = "Отображать значок ручной блокировки на К.А.", GroupName = "Значки на элементах схемы", Order = 5)]
    public bool SchemeMarkManuallyBlockedIsVisible
    {
        get => _schemeMarkManuallyBlockedIsVisible;
        set => SetPropertyValue(ref _schemeMarkManuallyBlockedIsVisible, value);
    }

    /// <summary>
    /// Отображать значок телемеханизированности на К.А.
    /// </summary>
    [Display(Name = "Отображать значок телемеханизированности на К.А.", GroupName = "Значки на элементах схемы", Order = 6)]
    public bool SchemeMarkHasTmProviderIsVisible
    {
        // Both accessors use _schemeMarkHasTmProviderProviderIsVisible, the one backing field
        // whose name does not follow its property. If either name is changed, keep the getter and
        // setter pointing at the same field.
        get => _schemeMarkHasTmProviderProviderIsVisible;
        set => SetPropertyValue(ref _schemeMarkHasTmProviderProviderIsVisible, value);
    }

    /// <summary>
    /// Отображать значок несоответствия нормальному режиму на К.А.
    /// </summary>
    [Display(Name = "Отображать значок несоответствия норм. режиму на К.А.", GroupName = "Значки на элементах схемы", Order = 7)]
    public bool SchemeMarkAbnormalIsVisible
    {
        get => _schemeMarkAbnormalIsVisible;
        set => SetPropertyValue(ref _schemeMarkAbnormalIsVisible, value);
    }

    /// <summary>
    /// Отображать значок нормально отключенных заземляющих ножей
    /// </summary>
    [Display(Name = "Отображать значок нормально отключенных ЗН", GroupName = "Значки на элементах схемы", Order = 8)]
    public bool SchemeMarkNormalOffForGroundingIsVisible
    {
        // This property and SchemeMarkNormalOffForNonGroundingIsVisible both use Order = 8, so
        // Order alone does not decide which of the two comes first within the group.
        get => _schemeMarkNormalOffForGroundingIsVisible;
        set => SetPropertyValue(ref _schemeMarkNormalOffForGroundingIsVisible, value);
    }

    /// <summary>
    /// Отображать значок нормально отключенных К.А. (кроме заземляющих ножей)
    /// </summary>
    [Display(Name = "Отображать значок нормально отключенных К.А. (кроме ЗН)", GroupName = "Значки на элементах схемы", Order = 8)]
    public bool SchemeMarkNormalOffForNonGroundingIsVisible
    {
        // The normal-off mark is split into two independent switches. This one covers switching
        // devices other than grounding blades, the previous one covers grounding blades, and
        // changing one never changes the other.
        get => _schemeMarkNormalOffForNonGroundingIsVisible;
        set => SetPropertyValue(ref _schemeMarkNormalOffForNonGroundingIsVisible, value);
    }

    /// <summary>
    /// Отображать префикс неактуального состояния К.А.
    /// </summary>
    [Display(Name = "Отображать префикс неактуального состояния К.А.", GroupName = "Значки на элементах схемы", Order = 9)]
    public bool SchemeMarkUnreliableStatusIsVisible
    {
        get => _schemeMarkUnreliableStatusIsVisible;
        set => SetPropertyValue(ref _schemeMarkUnreliableStatusIsVisible, value);
    }

    /// <summary>
    /// Отображать значок ручной установки на измерениях
    /// </summary>
    [Display(Name = "Отображать значок ручной установки на измерениях", GroupName = "Значки на элементах схемы", Order = 10)]
    public bool SchemeMarkAnalogManuallySetIsVisible
    {
        // Measurement marks (this one and SchemeMarkAnalogHasTmProviderIsVisible) follow the
        // switching-device marks at Orders 10 and 11, keeping both analog entries together at the
        // end of the flag list.
        get => _schemeMarkAnalogManuallySetIsVisible;
        set => SetPropertyValue(ref _schemeMarkAnalogManuallySetIsVisible, value);
    }

    /// <summary>
    /// Отображать значок телемеханизированности на измерениях
    /// </summary>
    [Display(Name = "Отображать значок телемеханизированности на измерениях", GroupName = "Значки на элементах схемы", Order = 11)]
    public bool SchemeMarkAnalogHasTmProviderIsVisible
    {
        get => _schemeMarkAnalogHasTmProviderIsVisible;
        set => SetPropertyValue(ref _schemeMarkAnalogHasTmProviderIsVisible, value);
    }

    /// <summary>
    /// Исходный масштаб значков на элементах схемы
    /// </summary>
    [Display(Name = "Исходный масштаб значков на элементах схемы", GroupName = "Значки на элементах схемы", Order = 12)]
    public SettingsSchemeMarksScale SchemeMarksScale
    {
        // The setter stores any value of SettingsSchemeMarksScale, including an integer cast to
        // the enum that names no member, because nothing here checks Enum.IsDefined.
        get => _schemeMarksScale;
        set => SetPropertyValue(ref _schemeMarksScale, value);
    }

    /// <summary>
    /// Стиль отображения неквитированности на К.А.
    /// </summary>
    [Display(Name = "Стиль отображения неквитированности на К.А.", GroupName = "Значки на элементах схемы", Order = 13)]
    public SettingsSchemeUnackedStyle SchemeUnackedStyle
    {
        // This group's last entry, at Order = 13. Like the scale above, it is an enum choice
        // rather than a bool.
        get => _schemeUnackedStyle;
        set => SetPropertyValue(ref _schemeUnackedStyle, value);
    }

    /// <summary>
    /// Отображать номер переносного заземления на схеме
    /// </summary>
    [Display(Name = "Отображать номер переносного заземления на схеме", GroupName = "Плакаты на схеме", Order = 1)]
    public bool IsSchemeGroundIndexVisible
    {
        // The "Плакаты на схеме" group starts here. Its five entries use Orders 1 to 5 with no
        // ties, so Order fully fixes their position in the grid.
        get => _isSchemeGroundIndexVisible;
        set => SetPropertyValue(ref _isSchemeGroundIndexVisible, value);
    }

    /// <summary>
    /// Запретить установку переносных заземлений с уже использованным номером
    /// </summary>
    [Display(Name = "Запретить установку ПЗ с уже использованным номером", GroupName = "Плакаты на схеме", Order = 2)]
    public bool IsSchemeGroundIndexObligatoryUnique
    {
        // This class only stores the flag and compares no grounding numbers itself. Setting it
        // true does not affect groundings that already exist.
        get => _isSchemeGroundIndexObligatoryUnique;
        set => SetPropertyValue(ref _isSchemeGroundIndexObligatoryUnique, value);
    }

    /// <summary>
    /// Разрешить установку переносных заземлений и расшиновок на К.А.
    /// </summary>
    [Display(Name = "Разрешить установку ПЗ и расшиновки на К.А.", GroupName = "Плакаты на схеме", Order = 3)]
    public bool IsSchemeGroundAndGapAllowedForSwitches
    {
        // One bool covers both portable grounding and bus gaps on switching devices.
        // IsSchemeGroundAllowedForCustomElements below is a separate flag, and this one does not
        // imply it.
        get => _isSchemeGroundAndGapAllowedForSwitches;
        set => SetPropertyValue(ref _isSchemeGroundAndGapAllowedForSwitches, value);
    }

    /// <summary>
    /// Разрешить установку переносных заземлений на произвольном элементе схемы
    /// </summary>
    [Display(Name = "Разрешить установку ПЗ на произвольном элементе схемы", GroupName = "Плакаты на схеме", Order = 4)]
    public bool IsSchemeGroundAllowedForCustomElements
    {
        get => _isSchemeGroundAllowedForCustomElements;
        set => SetPropertyValue(ref _isSchemeGroundAllowedForCustomElements, value);
    }

    /// <summary>
    /// Отображать переносные заземления и расшиновки в общем списке плакатов
    /// </summary>
    [Display(Name = "Отображать ПЗ и расшиновку в общем списке плакатов", GroupName = "Плакаты на схеме", Order = 5)]
    public bool IsSchemeGroundAndGapVisibleInList
    {
        // This flag affects only whether groundings and gaps are listed with the other posters. It
        // is independent of the three permission flags above it.
        get => _isSchemeGroundAndGapVisibleInList;
        set => SetPropertyValue(ref _isSchemeGroundAndGapVisibleInList, value);
    }

    /// <summary>
    /// Расположить схему и SVG при открытии
    /// </summary>
    [Display(Name = "Расположить схему и SVG при открытии", GroupName = "Схема", Order = 1)]
    public SettingsSchemeStartupLocation SchemeStartupLocation
    {
        // The "Схема" group begins here. A single enum value serves both schemes and SVG
        // documents, so the two cannot be given different startup locations through this class.
        get => _schemeStartupLocation;
        set => SetPropertyValue(ref _schemeStartupLocation, value);
    }

    /// <summary>
    /// Минимальный масштаб схемы
    /// </summary>
    [Display(Name = "Минимальный масштаб схемы (по умолчанию 0.05)", GroupName = "Схема", Order = 2)]
    public float SchemeMinScale
    {
        // SchemeMinScale and SchemeMaxScale share Order = 2, and the SVG pair shares Order = 3.
        // Each min/max pair therefore sorts together, but Order does not fix which member of a
        // pair comes first.
        get => _schemeMinScale;
        set => SetPropertyValue(ref _schemeMinScale, value);
    }

    /// <summary>
    /// Максимальный масштаб схемы
    /// </summary>
    [Display(Name = "Максимальный масштаб схемы (по умолчанию 4)", GroupName = "Схема", Order = 2)]
    public float SchemeMaxScale
    {
        // Nothing keeps SchemeMaxScale above SchemeMinScale. For example, setting min to 2 and max
        // to 1 stores both values unchanged, so code that reads them cannot assume min ≤ max.
        get => _schemeMaxScale;
        set => SetPropertyValue(ref _schemeMaxScale, value);
    }

    /// <summary>
    /// Минимальный масштаб SVG
    /// </summary>
    [Display(Name = "Минимальный масштаб SVG (по умолчанию 0.05)", GroupName = "Схема", Order = 3)]
    public float SvgMinScale
    {
        // The SVG limits are stored apart from the scheme limits. Changing SchemeMinScale leaves
        // SvgMinScale as it was, even though both labels quote the same 0.05.
        get => _svgMinScale;
        set => SetPropertyValue(ref _svgMinScale, value);
    }

    /// <summary>
    /// Максимальный масштаб SVG
    /// </summary>
    [Display(Name = "Максимальный масштаб SVG (по умолчанию 4)", GroupName = "Схема", Order = 3)]
    public float SvgMaxScale
    {
        // The default of 4 in the label is only text. With no initializer, a new instance has
        // SvgMaxScale equal to 0f, the same as SvgMinScale.
        get => _svgMaxScale;
        set => SetPropertyValue(ref _svgMaxScale, value);
    }

    /// <summary>
    /// Шрифт подписей на схеме
    /// </summary>
    [Display(Name = "Шрифт подписей на схеме", GroupName = "Схема", Order = 4)]
    public SettingsSchemeFont SchemeFont
    {
        // SchemeFont stores a value of the SettingsSchemeFont enum, not a font family or size
        // object.
        get => _schemeFont;
        set => SetPropertyValue(ref _schemeFont, value);
    }

    /// <summary>
    /// Выделять полужирным шрифтом значения измерений на схеме
    /// </summary>
    [Display(Name = "Выделять значения измерений полужирным шрифтом", GroupName = "Схема", Order = 5)]
    public bool UseSchemeBoldValues
    {
        // A single bool that switches bold measurement values on or off for the whole scheme. It
        // is independent of the red and yellow highlighting below.
        get => _useSchemeBoldValues;
        set => SetPropertyValue(ref _useSchemeBoldValues, value);
    }

    /// <summary>
    /// Выделять значения измерений красным цветом, если сработала аварийная уставка
    /// </summary>
    [Display(Name = "Выделять значения измерений красным цветом при уставке", GroupName = "Схема", Order = 6)]
    public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance
    {
        // Red and yellow highlighting each take a SettingsSchemeAnalogColorImportance value
        // instead of a bool, and both use Order = 6.
        get => _useSchemeRedValueImportance;
        set => SetPropertyValue(ref _useSchemeRedValueImportance, value);
    }

    /// <summary>
    /// Выделять значения измерений желтым цветом, если сработала предупредительная уставка
    /// </summary>
    [Display(Name = "Выделять значения измерений желтым цветом при уставке", GroupName = "Схема", Order = 6)]
    public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance
    {
        // This setting is stored apart from UseSchemeRedValueImportance, so any combination of red
        // and yellow choices is possible, including identical ones.
        get => _useSchemeYellowValueImportance;
        set => SetPropertyValue(ref _useSchemeYellowValueImportance, value);
    }

    /// <summary>
    /// Добавлять метку времени при сохранении схемы в файл
    /// </summary>
    [Display(Name = "Добавлять метку времени при сохранении схемы в файл", GroupName = "Схема", Order = 7)]
    public bool SchemeAddTimestampToStream
    {
        // This class only records whether a timestamp is wanted when the scheme is saved. It does
        // not produce the timestamp.
        get => _schemeAddTimestampToStream;
        set => SetPropertyValue(ref _schemeAddTimestampToStream, value);
    }

    /// <summary>
    /// Отображать пункт меню ввода информации о переключении
    /// </summary>
    [Display(Name = "Отображать пункт меню ввода информации о переключении", GroupName = "Схема", Order = 11)]
    public bool IsInputBreakerSwitchVisible
    {
        // Both menu-visibility flags use Order = 11, skipping 8 to 10. They sort after
        // SchemeAddTimestampToStream (Order = 7) and tie with each other.
        get => _isInputBreakerSwitchVisible;
        set => SetPropertyValue(ref _isInputBreakerSwitchVisible, value);
    }

    /// <summary>
    /// Отображать пункт меню ручного ввода значений с указанием даты
    /// </summary>
    [Display(Name = "Отображать пункт меню ручного ввода с указанием даты", GroupName = "Схема", Order = 11)]
    public bool IsSetTmTagBackdateVisible
    {
        get => _isSetTmTagBackdateVisible;
        set => SetPropertyValue(ref _isSetTmTagBackdateVisible, value);
    }

    /// <summary>
    /// Стиль отображения масляного выключателя
    /// </summary>
    [Display(Name = "Стиль отображения выключателя (масляного)", GroupName = "Элементы схемы", Order = 1)]
    public SettingsSchemeBreakerStyle SchemeBreakerOilStyle
    {
        // The "Элементы схемы" group starts here. Each of the four breaker kinds has its own
        // SettingsSchemeBreakerStyle field, so changing the oil breaker style leaves the vacuum,
        // air and Cf6 styles unchanged.
        get => _schemeBreakerOilStyle;
        set => SetPropertyValue(ref _schemeBreakerOilStyle, value);
    }

    /// <summary>
    /// Стиль отображения вакуумного выключателя
    /// </summary>
    [Display(Name = "Стиль отображения выключателя (вакуумного)", GroupName = "Элементы схемы", Order = 2)]
    public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle
    {
        get => _schemeBreakerVacuumStyle;
        set => SetPropertyValue(ref _schemeBreakerVacuumStyle, value);
    }

    /// <summary>
    /// Стиль отображения воздушного выключателя
    /// </summary>
    [Display(Name = "Стиль отображения выключателя (воздушного)", GroupName = "Элементы схемы", Order = 3)]
    public SettingsSchemeBreakerStyle SchemeBreakerAirStyle
    {
        get => _schemeBreakerAirStyle;
        set => SetPropertyValue(ref _schemeBreakerAirStyle, value);
    }

    /// <summary>
    /// Стиль отображения элегазового выключателя
    /// </summary>
    [Display(Name = "Стиль отображения выключателя (элегазового)", GroupName = "Элементы схемы", Order = 4)]
    public SettingsSchemeBreakerStyle SchemeBreakerCf6Style
    {
        // The Cf6 breaker uses the same enum as the other three breakers, so any style available
        // to one breaker kind is also available to this one.
        get => _schemeBreakerCf6Style;
        set => SetPropertyValue(ref _schemeBreakerCf6Style, value);
    }

    /// <summary>
    /// Стиль отображения разъединителя
    /// </summary>
    [Display(Name = "Стиль отображения разъединителя", GroupName = "Элементы схемы", Order = 5)]
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle
    {
        // Plain and regime disconnectors share the SettingsSchemeDisconnectorStyle type and both
        // use Order = 5. They still keep separate fields, so each can carry a different style.
        get => _schemeDisconnectorStyle;
        set => SetPropertyValue(ref _schemeDisconnectorStyle, value);
    }

    /// <summary>
    /// Стиль отображения режимного разъединителя
    /// </summary>
    [Display(Name = "Стиль отображения разъединителя (режимного)", GroupName = "Элементы схемы", Order = 5)]
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle
    {
        get => _schemeDisconnectorRegimeStyle;
        set => SetPropertyValue(ref _schemeDisconnectorRegimeStyle, value);
    }

    /// <summary>
    /// Стиль отображения разъединителя-предохранителя
    /// </summary>
    [Display(Name = "Стиль отображения разъединителя-предохранителя", GroupName = "Элементы схемы", Order = 6)]
    public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle
    {
        // Fuse disconnectors, grounding disconnectors, drawouts and valves each use their own enum
        // type. Their styles cannot be copied from the disconnector settings above without a
        // conversion.
        get => _schemeFuseDisconnectorStyle;
        set => SetPropertyValue(ref _schemeFuseDisconnectorStyle, value);
    }

    /// <summary>
    /// Стиль отображения заземляющего ножа
    /// </summary>
    [Display(Name = "Стиль отображения заземляющего ножа", GroupName = "Элементы схемы", Order = 7)]
    public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle
    {
        get => _schemeGroundDisconnectorStyle;
        set => SetPropertyValue(ref _schemeGroundDisconnectorStyle, value);
    }

    /// <summary>
    /// Стиль отображения выключателя нагрузки
    /// </summary>
    [Display(Name = "Стиль отображения выключателя нагрузки", GroupName = "Элементы схемы", Order = 8)]
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle
    {
        // Load breakers follow the disconnector pattern, with a plain and a regime style of the
        // same enum type. Unlike the disconnectors, they take distinct Orders 8 and 9.
        get => _schemeLoadBreakerStyle;
        set => SetPropertyValue(ref _schemeLoadBreakerStyle, value);
    }

    /// <summary>
    /// Стиль отображения режимного выключателя нагрузки
    /// </summary>
    [Display(Name = "Стиль отображения выключателя нагрузки (режимного)", GroupName = "Элементы схемы", Order = 9)]
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle
    {
        get => _schemeLoadBreakerRegimeStyle;
        set => SetPropertyValue(ref _schemeLoadBreakerRegimeStyle, value);
    }

    /// <summary>
    /// Стиль отображения выкатной тележки
    /// </summary>
    [Display(Name = "Стиль отображения выкатной тележки", GroupName = "Элементы схемы", Order = 10)]
    public SettingsSchemeDrawoutStyle SchemeDrawoutStyle
    {
        get => _schemeDrawoutStyle;
        set => SetPropertyValue(ref _schemeDrawoutStyle, value);
    }

    /// <summary>
    /// Стиль отображения вентилей трубопроводов
    /// </summary>
    [Display(Name = "Стиль отображения вентилей трубопроводов", GroupName = "Элементы схемы", Order = 11)]
    public SettingsSchemeValveStyle SchemeValveStyle
    {
        get => _schemeValveStyle;
        set => SetPropertyValue(ref _schemeValveStyle, value);
    }

    /// <summary>
    /// Толщина ошиновки на схеме
    /// </summary>
    [Display(Name = "Толщина ошиновки", GroupName = "Элементы схемы", Order = 12)]
    public int SchemeJunctionWeight
    {
        // The nine weight properties from here to SchemeDeviceWeight use Orders 12 to 20 in
        // sequence. Each is an independent int, and this class keeps no ratio between any two of
        // them, for example between bus bar and junction.
        get => _schemeJunctionWeight;
        set => SetPropertyValue(ref _schemeJunctionWeight, value);
    }

    /// <summary>
    /// Толщина шины на схеме
    /// </summary>
    [Display(Name = "Толщина шины", GroupName = "Элементы схемы", Order = 13)]
    public int SchemeBusBarWeight
    {
        get => _schemeBusBarWeight;
        set => SetPropertyValue(ref _schemeBusBarWeight, value);
    }

    /// <summary>
    /// Толщина кабельной линии на схеме
    /// </summary>
    [Display(Name = "Толщина кабельной линии", GroupName = "Элементы схемы", Order = 14)]
    public int SchemeCableLineWeight
    {
        get => _schemeCableLineWeight;
        set => SetPropertyValue(ref _schemeCableLineWeight, value);
    }

    /// <summary>
    /// Толщина воздушной линии на схеме
    /// </summary>
    [Display(Name = "Толщина воздушной линии", GroupName = "Элементы схемы", Order = 15)]
    public int SchemeAirLineWeight
    {
        get => _schemeAirLineWeight;
        set => SetPropertyValue(ref _schemeAirLineWeight, value);
    }

    /// <summary>
    /// Толщина линии связи на схеме
    /// </summary>
    [Display(Name = "Толщина линии связи", GroupName = "Элементы схемы", Order = 16)]
    public int SchemeCommunicationLineWeight
    {
        get => _schemeCommunicationLineWeight;
        set => SetPropertyValue(ref _schemeCommunicationLineWeight, value);
    }

    /// <summary>
    /// Толщина линии трубопровода на схеме
    /// </summary>
    [Display(Name = "Толщина трубопровода", GroupName = "Элементы схемы", Order = 17)]
    public int SchemePipeLineWeight
    {
        // Pipelines get a weight setting but, unlike air, cable and communication lines, no
        // line-style setting in this class.
        get => _schemePipeLineWeight;
        set => SetPropertyValue(ref _schemePipeLineWeight, value);
    }

    /// <summary>
    /// Толщина силовых трансформаторов на схеме
    /// </summary>
    [Display(Name = "Толщина силовых трансформаторов", GroupName = "Элементы схемы", Order = 18)]
    public int SchemeTransformerWeight
    {
        get => _schemeTransformerWeight;
        set => SetPropertyValue(ref _schemeTransformerWeight, value);
    }

    /// <summary>
    /// Толщина оборудования на схеме (за исключением коммутационных аппаратов)
    /// </summary>
    [Display(Name = "Толщина оборудования (кроме К.А.)", GroupName = "Элементы схемы", Order = 19)]
    public int SchemeEquipmentWeight
    {
        // SchemeDeviceWeight below stores the weight for switching devices separately, so the two
        // values can differ freely.
        get => _schemeEquipmentWeight;
        set => SetPropertyValue(ref _schemeEquipmentWeight, value);
    }

    /// <summary>
    /// Толщина коммутационных аппаратов на схеме
    /// </summary>
    [Display(Name = "Толщина К.А.", GroupName = "Элементы схемы", Order = 20)]
    public int SchemeDeviceWeight
    {
        get => _schemeDeviceWeight;
        set => SetPropertyValue(ref _schemeDeviceWeight, value);
    }

    /// <summary>
    /// Стиль отображения воздушной линии
    /// </summary>
    [Display(Name = "Стиль отображения воздушной линии", GroupName = "Элементы схемы", Order = 21)]
    public SettingsSchemeLineStyle SchemeAirLineStyle
    {
        // Air, cable and communication lines share the SettingsSchemeLineStyle type but are stored
        // in three fields, so each line kind keeps its own style.
        get => _schemeAirLineStyle;
        set => SetPropertyValue(ref _schemeAirLineStyle, value);
    }

    /// <summary>
    /// Стиль отображения кабельной линии
    /// </summary>
    [Display(Name = "Стиль отображения кабельной линии", GroupName = "Элементы схемы", Order = 22)]
    public SettingsSchemeLineStyle SchemeCableLineStyle
    {
        get => _schemeCableLineStyle;
        set => SetPropertyValue(ref _schemeCableLineStyle, value);
    }

    /// <summary>
    /// Стиль отображения линии связи
    /// </summary>
    [Display(Name = "Стиль отображения линии связи", GroupName = "Элементы схемы", Order = 23)]
    public SettingsSchemeLineStyle SchemeCommunicationLineStyle
    {
        get => _schemeCommunicationLineStyle;
        set => SetPropertyValue(ref _schemeCommunicationLineStyle, value);
    }

    /// <summary>
    /// Стиль отображения точки присоединения ошиновки к шине
    /// </summary>
    [Display(Name = "Стиль отображения точки присоединения ошиновки к шине", GroupName = "Элементы схемы", Order = 24)]
    public SettingsSchemePointBusBarStyle SchemePointBusBarStyle
    {
        // This is the last entry of "Элементы схемы", at Order = 24. Its enum is used by no other
        // property in this class.
        get => _schemePointBusBarStyle;
        set => SetPropertyValue(ref _schemePointBusBarStyle, value);
    }

    /// <summary>
    /// Выделять сигналы цветом в сводных панелях Excel
    /// </summary>
    [Display(Name = "Выделять сигналы цветом", GroupName = "Сводные панели Excel", Order = 1)]
    public SettingsExcelColorHighlightType UseExcelStatusColors
    {
        // The "Сводные панели Excel" group uses Orders 1–4 for signal settings and 11–14 for
        // measurement settings. Because of the gap, the signal block always sorts before the
        // measurement block.
        get => _useExcelStatusColors;
        set => SetPropertyValue(ref _useExcelStatusColors, value);
    }

    /// <summary>
    /// Цвет сигнала в сводных панелях Excel при включенном состоянии
    /// </summary>
    [Display(Name = "Цвет сигнала при включенном состоянии", GroupName = "Сводные панели Excel", Order = 2)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelStatusOn
    {
        // The Editor attribute replaces the default editor with a Telerik RadColorPicker and binds
        // this property to the picker's SelectedColor. EditorStyle.None shows the picker inline in
        // the grid row instead of in a drop-down or a separate window.
        get => _colorExcelStatusOn;
        set => SetPropertyValue(ref _colorExcelStatusOn, value);
    }

    /// <summary>
    /// Цвет сигнала в сводных панелях Excel при отключенном состоянии
    /// </summary>
    [Display(Name = "Цвет сигнала при отключенном состоянии", GroupName = "Сводные панели Excel", Order = 3)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelStatusOff
    {
        // This uses the same editor arrangement as ColorExcelStatusOn. The three signal colors are
        // independent, so on and off may even hold the same color.
        get => _colorExcelStatusOff;
        set => SetPropertyValue(ref _colorExcelStatusOff, value);
    }

    /// <summary>
    /// Цвет сигнала в сводных панелях Excel при недостоверном состоянии
    /// </summary>
    [Display(Name = "Цвет сигнала при недостоверном состоянии", GroupName = "Сводные панели Excel", Order = 4)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelStatusUnreliable
    {
        // The unreliable-signal color is separate from ColorExcelAnalogUnreliable below, so
        // signals and measurements can mark unreliability differently.
        get => _colorExcelStatusUnreliable;
        set => SetPropertyValue(ref _colorExcelStatusUnreliable, value);
    }

    /// <summary>
    /// Выделять измерения цветом в сводных панелях Excel
    /// </summary>
    [Display(Name = "Выделять измерения цветом", GroupName = "Сводные панели Excel", Order = 11)]
    public SettingsExcelColorHighlightType UseExcelAnalogColors
    {
        // Signals and measurements each have their own SettingsExcelColorHighlightType switch. The
        // colors stay stored whatever this switch holds, so turning highlighting off keeps them
        // for later.
        get => _useExcelAnalogColors;
        set => SetPropertyValue(ref _useExcelAnalogColors, value);
    }

    /// <summary>
    /// Цвет измерения в сводных панелях Excel при недостоверном значении
    /// </summary>
    [Display(Name = "Цвет измерения при недостоверном значении", GroupName = "Сводные панели Excel", Order = 12)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelAnalogUnreliable
    {
        get => _colorExcelAnalogUnreliable;
        set => SetPropertyValue(ref _colorExcelAnalogUnreliable, value);
    }

    /// <summary>
    /// Цвет измерения в сводных панелях Excel при срабатывании аварийной уставки
    /// </summary>
    [Display(Name = "Цвет измерения при взведенной аварийной уставке", GroupName = "Сводные панели Excel", Order = 13)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelAnalogAlarmAlert
    {
        // The alert and warning colors are full Color values. By contrast,
        // UseSchemeRedValueImportance and UseSchemeYellowValueImportance on the scheme side store
        // only an importance choice and no color.
        get => _colorExcelAnalogAlarmAlert;
        set => SetPropertyValue(ref _colorExcelAnalogAlarmAlert, value);
    }

    /// <summary>
    /// Цвет измерения в сводных панелях Excel при срабатывании предупредительной уставки
    /// </summary>
    [Display(Name = "Цвет измерения при взведенной предупредительной уставке", GroupName = "Сводные панели Excel", Order = 14)]
    [Editor(typeof(RadColorPicker), "SelectedColor", EditorStyle.None)]
    public Color ColorExcelAnalogAlarmWarning
    {
        get => _colorExcelAnalogAlarmWarning;
        set => SetPropertyValue(ref _colorExcelAnalogAlarmWarning, value);
    }

    /// <summary>
    /// Разрешить отключение подтверждения удаления документов
    /// </summary>
    [Display(Name = "Разрешить отключение подтверждения удаления документов", GroupName = "Документы", Order = 1)]
    public bool CanSkipDocumentDeleteConfirmation
    {
        // This is the only member of the "Документы" group. It holds one flag for the whole
        // application and records nothing per document or per user.
        get => _canSkipDocumentDeleteConfirmation;
        set => SetPropertyValue(ref _canSkipDocumentDeleteConfirmation, value);
    }

    /// <summary>
    /// ID карты (устаревший параметр)
    /// </summary>
    [Display(Name = "ID Карты (устаревш.)", GroupName = "Карта", Order = 101)]
    public int MapId
    {
        // MapId uses Order = 101 and ShowDeprecatedMap uses Order = 100. This puts both deprecated
        // entries after every other map setting, whose Orders run from 1 to 11.
        get => _mapId;
        set => SetPropertyValue(ref _mapId, value);
    }

    /// <summary>
    /// Показывать устаревший вариант карты
    /// </summary>
    [Display(Name = "Показывать устаревший вариант карты (устаревш.)", GroupName = "Карта", Order = 100)]
    public bool ShowDeprecatedMap
    {
        // A bool independent of MapId. Switching the deprecated map off leaves the stored MapId as
        // it was.
        get => _showDeprecatedMap;
        set => SetPropertyValue(ref _showDeprecatedMap, value);
    }

    /// <summary>
    /// Шаблон запроса к серверу с изображениями тайлов карты
    /// </summary>
    [Display(Name = "Шаблон URL-запроса к сервису тайлов", GroupName = "Карта", Order = 1)]
    public string MapTileUrlFormat
    {
        // The template is stored verbatim. Nothing here checks that it is a valid URL or contains
        // any placeholder, so an empty or malformed template is accepted.
        get => _mapTileUrlFormat;
        set => SetPropertyValue(ref _mapTileUrlFormat, value);
    }

    /// <summary>
    /// Шаблон запроса к серверу геокодирования
    /// </summary>
    [Display(Name = "Шаблон URL-запроса к сервису геокодирования", GroupName = "Карта", Order = 2)]
    public string MapGeocodeUrlFormat
    {
        // The geocode and reverse geocode templates both use Order = 2 while the tile template
        // uses 1, and no map entry uses Order = 3.
        get => _mapGeocodeUrlFormat;
        set => SetPropertyValue(ref _mapGeocodeUrlFormat, value);
    }

    /// <summary>
    /// Шаблон запроса к серверу обратного геокодирования
    /// </summary>
    [Display(Name = "Шаблон URL-запроса к сервису обратного геокодирования", GroupName = "Карта", Order = 2)]
    public string MapReverseGeocodeUrlFormat
    {
        get => _mapReverseGeocodeUrlFormat;
        set => SetPropertyValue(ref _mapReverseGeocodeUrlFormat, value);
    }

    /// <summary>
    /// Минимальный масштаб карты
    /// </summary>
    [Display(Name = "Минимальный масштаб карты (рекомендуется не меньше 10)", GroupName = "Карта", Order = 4)]
    public int MapMinZoomLevel
    {
        // The limits recommended in the labels (at least 10, at most 18) are not enforced. The
        // setter stores any int, including negative values.
        get => _mapMinZoomLevel;
        set => SetPropertyValue(ref _mapMinZoomLevel, value);
    }

    /// <summary>
    /// Максимальный масштаб карты
    /// </summary>
    [Display(Name = "Максимальный масштаб карты (рекомендуется не больше 18)", GroupName = "Карта", Order = 5)]
    public int MapMaxZoomLevel
    {
        // Nothing ties MapMaxZoomLevel to MapMinZoomLevel or to MapClusteringMaxZoomLevel. For
        // instance, min 15 and max 12 are both stored as given.
        get => _mapMaxZoomLevel;
        set => SetPropertyValue(ref _mapMaxZoomLevel, value);
    }

    /// <summary>
    /// Сохранять масштаб при переключении фокуса на область или метку карты
    /// </summary>
    [Display(Name = "Сохранять масштаб при переходе на область/метку карты", GroupName = "Карта", Order = 6)]
    public bool MapKeepZoomWhenFocusing
    {
        get => _mapKeepZoomWhenFocusing;
        set => SetPropertyValue(ref _mapKeepZoomWhenFocusing, value);
    }

    /// <summary>
    /// Объединять близлежащие метки карты в кластер
    /// </summary>
    [Display(Name = "Объединять метки в кластер", GroupName = "Карта", Order = 7)]
    public bool MapUseClustering
    {
        // MapUseClustering and MapClusteringMaxZoomLevel are separate settings. The zoom threshold
        // stays stored while clustering is switched off.
        get => _mapUseClustering;
        set => SetPropertyValue(ref _mapUseClustering, value);
    }

    /// <summary>
    /// Максимальный масштаб карты для объединения меток в кластеры
    /// </summary>
    [Display(Name = "Максимальный масштаб для объединения меток в кластер", GroupName = "Карта", Order = 8)]
    public int MapClusteringMaxZoomLevel
    {
        get => _mapClusteringMaxZoomLevel;
        set => SetPropertyValue(ref _mapClusteringMaxZoomLevel, value);
    }

    /// <summary>
    /// Порядок отображения слоёв карты
    /// </summary>
    [Display(Name = "Сортировка слоёв карты в списке", GroupName = "Карта", Order = 9)]
    public SettingsMapLayersOrder MapLayersOrder
    {
        // According to its Display name, this enum sets how layers are sorted in the layer list.
        get => _mapLayersOrder;
        set => SetPropertyValue(ref _mapLayersOrder, value);
    }

    /// <summary>
    /// Выделять линию при наведении на смежную область
    /// </summary>
    [Display(Name = "Выделять линию при наведении на смежную область", GroupName = "Карта", Order = 10)]
    public bool MapUseLineAreaToHighlight
    {
        // A single bool that turns highlighting of a line on hover over an adjacent area on or
        // off. It is independent of the clustering and zoom settings.
        get => _mapUseLineAreaToHighlight;
        set => SetPropertyValue(ref _mapUseLineAreaToHighlight, value);
    }

    /// <summary>
    /// Копирайт карты
    /// </summary>
    [Display(Name = "Тип копирайта карты", GroupName = "Карта", Order = 11)]
    public SettingsMapCopyright MapCopyright
    {
        get => _mapCopyright;
        set => SetPropertyValue(ref _mapCopyright, value);
    }

    #endregion Public properties
}
