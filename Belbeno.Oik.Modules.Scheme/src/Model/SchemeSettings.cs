using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Настройки мнемосхемы.
/// Примечание: Это вспомогательный класс для небольшой оптимизации.
/// </summary>
public class SchemeSettings
{
    #region Automation settings
    /// <summary>
    /// Способ позиционирования при загрузке схемы.
    /// </summary>
    public SettingsSchemeStartupLocation SchemeStartupLocation { get; init; }

    /// <summary>
    /// Минимальный масштаб мнемосхемы при масштабировании колесиком мыши (в процентах).
    /// </summary>
    public float SchemeMinScale { get; init; }
	
    /// <summary>
    /// Максимальный масштаб мнемосхемы при масштабировании колесиком мыши (в процентах).
    /// </summary>
    public float SchemeMaxScale { get; init; }

    /// <summary>
    /// Текущий шрифт мнемосхемы.
    /// </summary>
    public SettingsSchemeFont SchemeFont { get; init; }

    /// <summary>
    /// Признак использования полужирного шрифта для отображения показаний измерений на мнемосхеме.
    /// </summary>
    public bool UseSchemeBoldValues { get; init; }

    /// <summary>
    /// Правило окраски тега телеизмерения при достижении красной уставки.
    /// </summary>
    public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance { get; init; }

    /// <summary>
    /// Правило окраски тега телеизмерения при достижении желтой уставки.
    /// </summary>
    public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance { get; init; }

    /// <summary>
    /// Добавлять таймштамп при выводе телеизмерений на мнемосхеме.
    /// </summary>
    public bool SchemeAddTimestampToStream { get; init; }

    /// <summary>
    /// Отображать условное обозначение заземления на мнемосхеме.
    /// </summary>
    public bool IsSchemeGroundIndexVisible { get; init; }

    /// <summary>
    /// Дополнительно отобразить состояния ЗРК на мнемосхеме.
    /// </summary>
    public bool IsSchemeGroundAndGapAllowedForSwitches { get; init; }

    /// <summary>
    /// Дополнительно отобразить состояния заземления на элементах мнемосхемы.
    /// </summary>
    public bool IsSchemeGroundAllowedForCustomElements { get; init; }

    /// <summary>
    /// Дополнительно отображать значения ЗРК в списках телетрансляции.
    /// </summary>
    public bool IsSchemeGroundAndGapVisibleInList { get; init; }

    /// <summary>
    /// Дополнительно отображать выключатель ввода в схеме.
    /// </summary>
    public bool IsInputBreakerSwitchVisible { get; init; }

    /// <summary>
    /// Отображать кнопку "Задать тау ТУ" в контекстном меню для установки тега измерения.
    /// </summary>
    public bool IsSetTmTagBackdateVisible { get; init; }
    #endregion

    #region Marks settings
    /// <summary>
    /// Режим отображения маркеров.
    /// </summary>
    public SettingsSchemeMarksScale SchemeMarksScale { get; init; }

    /// <summary>
    /// Отображать маркер ручного ввода на мнемосхеме.
    /// </summary>
    public bool SchemeMarkManuallySetIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер запрета ручного ввода на мнемосхеме.
    /// </summary>
    public bool SchemeMarkManuallyBlockedIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер оперативный блокировки на мнемосхеме.
    /// </summary>
    public bool SchemeMarkOperLockIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер аварийной деблокировки на мнемосхеме.
    /// </summary>
    public bool SchemeMarkEmergencyDelockIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер отсутствия поступления данных о ТС в ТМ на мнемосхеме.
    /// </summary>
    public bool SchemeMarkHasTmProviderIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер нештатной индикации на мнемосхеме (кроме заземлителей).
    /// </summary>
    public bool SchemeMarkAbnormalIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер выключен (не заземл.) на мнемосхеме.
    /// </summary>
    public bool SchemeMarkNormalOffForNonGroundingIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер выклюен (заземлитель) на мнемосхеме.
    /// </summary>
    public bool SchemeMarkNormalOffForGroundingIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер недостоверной индикации на мнемосхеме.
    /// </summary>
    public bool SchemeMarkUnreliableStatusIsVisible { get; init; }

    /// <summary>
    /// Отображать неквитированную телесигнализацию.
    /// </summary>
    public SettingsSchemeUnackedStyle SchemeUnackedStyle { get; init; }

    /// <summary>
    /// Отображать маркер ручного ввода рядом с телеизмерением на мнемосхеме.
    /// </summary>
    public bool SchemeMarkAnalogManuallySetIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер отсутствия поступления ТИ в ТМ на мнемосхеме.
    /// </summary>
    public bool SchemeMarkAnalogHasTmProviderIsVisible { get; init; }

    /// <summary>
    /// Отображать маркер блокировки.
    /// </summary>
    public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus { get; init; }
    #endregion

    #region Device settings
    /// <summary>
    /// Изображение маслянного выключателя на мнемосхеме.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerOilStyle { get; init; }

    /// <summary>
    /// Изображение вакуумного выключателя на мнемосхеме.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle { get; init; }

    /// <summary>
    /// Изображение воздушного выключателя на мнемосхеме.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerAirStyle { get; init; }

    /// <summary>
    /// Изображение элегазового выключателя на мнемосхеме.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerCf6Style { get; init; }

    /// <summary>
    /// Схематическое изображение выключателя нагрузки на мнемосхеме.
    /// </summary>
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle { get; init; }

    /// <summary>
    /// Текущий режим схематического изображения выключателя нагрузки на мнемосхеме.
    /// </summary>
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle { get; init; }

    /// <summary>
    /// Схематическое изображение разъединителя на мнемосхеме.
    /// </summary>
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle { get; init; }

    /// <summary>
    /// Текущий режим схематического изображения разъединителя на мнемосхеме.
    /// </summary>
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle { get; init; }

    /// <summary>
    /// Схематическое изображение выключателя-разъединителя на мнемосхеме.
    /// </summary>
    public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle { get; init; }

    /// <summary>
    /// Схематическое изображение заземлителя на мнемосхеме.
    /// </summary>
    public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle { get; init; }

    /// <summary>
    /// Схематическое изображение выкатного элемента на мнемосхеме.
    /// </summary>
    public SettingsSchemeDrawoutStyle SchemeDrawoutStyle { get; init; }

    /// <summary>
    /// Схематическое изображение задвижки на мнемосхеме.
    /// </summary>
    public SettingsSchemeValveStyle SchemeValveStyle { get; init; }
    #endregion

    #region Editor settings
    /// <summary>
    /// Ширина соединения элементов на мнемосхеме.
    /// </summary>
    public int SchemeJunctionWeight { get; init; }

    /// <summary>
    /// Ширина отображения линий сборных шин на мнемосхеме.
    /// </summary>
    public int SchemeBusBarWeight { get; init; }

    /// <summary>
    /// Ширина отображения линий воздушного ПС на мнемосхеме.
    /// </summary>
    public int SchemeAirLineWeight { get; init; }

    /// <summary>
    /// Ширина отображения линий кабельного ПС на мнемосхеме.
    /// </summary>
    public int SchemeCableLineWeight { get; init; }

    /// <summary>
    /// Ширина отображения линий связи на мнемосхеме.
    /// </summary>
    public int SchemeCommunicationLineWeight { get; init; }

    /// <summary>
    /// Ширина отображения "трубной" связи на мнемосхеме.
    /// </summary>
    public int SchemePipeLineWeight { get; init; }

    /// <summary>
    /// Ширина отображения трансформатора на мнемосхеме.
    /// </summary>
    public int SchemeTransformerWeight { get; init; }

    /// <summary>
    /// Ширина отображения оборудования на мнемосхеме.
    /// </summary>
    public int SchemeEquipmentWeight { get; init; }

    /// <summary>
    /// Ширина отображения устройств на мнемосхеме.
    /// </summary>
    public int SchemeDeviceWeight { get; init; }
    #endregion
    #region Line

    /// <summary>
    /// Условное обозначение воздушного ПС.
    /// </summary>
    public SettingsSchemeLineStyle SchemeAirLineStyle { get; init; }

    /// <summary>
    /// Условное обозначение кабельного ПС.
    /// </summary>
    public SettingsSchemeLineStyle SchemeCableLineStyle { get; init; }

    /// <summary>
    /// Условное обозначение линий связи.
    /// </summary>
    public SettingsSchemeLineStyle SchemeCommunicationLineStyle { get; init; }

    /// <summary>
    /// Отображать шиносоединительный выключатель на ТТ точке в схеме "4 дуги".
    /// </summary>
    public SettingsSchemePointBusBarStyle SchemePointBusBarStyle { get; init; }
    #endregion
}

/// <summary>
/// Маппер настроек мнемосхемы.
/// </summary>
internal static class SchemeSettingMapperExtensions
{
    /// <summary>
    /// Полчение настроек мнемосхемы из объекта параметров.
    /// </summary>
    /// <param name="appSettings">Настройки.</param>
    /// <returns>Настройки мнемосхемы.</returns>
    public static SchemeSettings MapToSchemeSettings(this AppSettingsDto appSettings)
    {
        // Every property has to be copied here by hand; a new setting added to SchemeSettings but
        // left out of this list stays at its default value.
        return new SchemeSettings
        {
            SchemeStartupLocation = appSettings.SchemeStartupLocation,
            SchemeMinScale = appSettings.SchemeMinScale,
            SchemeMaxScale = appSettings.SchemeMaxScale,
            SchemeFont = appSettings.SchemeFont,
            UseSchemeBoldValues = appSettings.UseSchemeBoldValues,
            UseSchemeRedValueImportance = appSettings.UseSchemeRedValueImportance,
            UseSchemeYellowValueImportance = appSettings.UseSchemeYellowValueImportance,
            SchemeAddTimestampToStream = appSettings.SchemeAddTimestampToStream,
            IsSchemeGroundIndexVisible = appSettings.IsSchemeGroundIndexVisible,
            IsSchemeGroundAndGapAllowedForSwitches = appSettings.IsSchemeGroundAndGapAllowedForSwitches,
            IsSchemeGroundAllowedForCustomElements = appSettings.IsSchemeGroundAllowedForCustomElements,
            IsSchemeGroundAndGapVisibleInList = appSettings.IsSchemeGroundAndGapVisibleInList,
            IsInputBreakerSwitchVisible = appSettings.IsInputBreakerSwitchVisible,
            IsSetTmTagBackdateVisible = appSettings.IsSetTmTagBackdateVisible,
            SchemeMarksScale = appSettings.SchemeMarksScale,
            SchemeMarkManuallySetIsVisible = appSettings.SchemeMarkManuallySetIsVisible,
            SchemeMarkManuallyBlockedIsVisible = appSettings.SchemeMarkManuallyBlockedIsVisible,
            SchemeMarkOperLockIsVisible = appSettings.SchemeMarkOperLockIsVisible,
            SchemeMarkEmergencyDelockIsVisible = appSettings.SchemeMarkEmergencyDelockIsVisible,
            SchemeMarkHasTmProviderIsVisible = appSettings.SchemeMarkHasTmProviderIsVisible,
            SchemeMarkAbnormalIsVisible = appSettings.SchemeMarkAbnormalIsVisible,
            SchemeMarkNormalOffForNonGroundingIsVisible = appSettings.SchemeMarkNormalOffForNonGroundingIsVisible,
            SchemeMarkNormalOffForGroundingIsVisible = appSettings.SchemeMarkNormalOffForGroundingIsVisible,
            SchemeMarkUnreliableStatusIsVisible = appSettings.SchemeMarkUnreliableStatusIsVisible,
            SchemeUnackedStyle = appSettings.SchemeUnackedStyle,
            SchemeMarkAnalogManuallySetIsVisible = appSettings.SchemeMarkAnalogManuallySetIsVisible,
            SchemeMarkAnalogHasTmProviderIsVisible = appSettings.SchemeMarkAnalogHasTmProviderIsVisible,
            SchemeMarkOperLockStatus = appSettings.SchemeMarkOperLockStatus,
            SchemeBreakerOilStyle = appSettings.SchemeBreakerOilStyle,
            SchemeBreakerVacuumStyle = appSettings.SchemeBreakerVacuumStyle,
            SchemeBreakerAirStyle = appSettings.SchemeBreakerAirStyle,
            SchemeBreakerCf6Style = appSettings.SchemeBreakerCf6Style,
            SchemeLoadBreakerStyle = appSettings.SchemeLoadBreakerStyle,
            SchemeLoadBreakerRegimeStyle = appSettings.SchemeLoadBreakerRegimeStyle,
            SchemeDisconnectorStyle = appSettings.SchemeDisconnectorStyle,
            SchemeDisconnectorRegimeStyle = appSettings.SchemeDisconnectorRegimeStyle,
            SchemeFuseDisconnectorStyle = appSettings.SchemeFuseDisconnectorStyle,
            SchemeGroundDisconnectorStyle = appSettings.SchemeGroundDisconnectorStyle,
            SchemeDrawoutStyle = appSettings.SchemeDrawoutStyle,
            SchemeValveStyle = appSettings.SchemeValveStyle,
            SchemeJunctionWeight = appSettings.SchemeJunctionWeight,
            SchemeBusBarWeight = appSettings.SchemeBusBarWeight,
            SchemeAirLineWeight = appSettings.SchemeAirLineWeight,
            SchemeCableLineWeight = appSettings.SchemeCableLineWeight,
            SchemeCommunicationLineWeight = appSettings.SchemeCommunicationLineWeight,
            SchemePipeLineWeight = appSettings.SchemePipeLineWeight,
            SchemeTransformerWeight = appSettings.SchemeTransformerWeight,
            SchemeEquipmentWeight = appSettings.SchemeEquipmentWeight,
            SchemeDeviceWeight = appSettings.SchemeDeviceWeight,
            SchemeAirLineStyle = appSettings.SchemeAirLineStyle,
            SchemeCableLineStyle = appSettings.SchemeCableLineStyle,
            SchemeCommunicationLineStyle = appSettings.SchemeCommunicationLineStyle,
            SchemePointBusBarStyle = appSettings.SchemePointBusBarStyle
        };
    }
}
