/*
 * Holds the user settings enumerations. Most members carry a Display name that serves as their UI
 * label. Where a number has meaning, it is set explicitly: preload and cap values equal the counts
 * themselves, and mark scales equal percentages. The trailing members of several scheme style
 * enums carry no Display name. Their numbers continue the sequence, so the zero member, not one
 * called Default, is the default value. SettingsFrequencyExtensions turns the two update-frequency
 * enums into a period and a minute count.
 */
using System.ComponentModel.DataAnnotations;

namespace Belbeno.Oik.Web.ClientX.Models;

public enum SettingsTheme
{
    [Display(Name = "Светлая")]
    Light,
    [Display(Name = "Тёмная")]
    Dark,
    [Display(Name = "Светлая - Серая")]
    LightGrayHighContrast
}

public enum SettingsDocumentsTagsOrder
{
    [Display(Name = "По алфавиту")]
    Alphabet,
    [Display(Name = "По популярности")]
    Popularity
}

/// <summary>
/// Each value is the count itself, for example Load100 = 100. None = 0 means no preload.
/// </summary>
public enum SettingsMonitorEventPreloadRecent
{
    [Display(Name = "Не загружать")]
    None = 0,
    [Display(Name = "Не более 100 за последние сутки")]
    Load100 = 100,
    [Display(Name = "Не более 1000 за последние сутки")]
    Load1000 = 1000
}

/// <summary>
/// The value is the cap itself, and 0 stands for no cap. V5000 is 5000.
/// </summary>
public enum SettingsMonitorEventCountMax
{
    [Display(Name = "Без ограничений")]
    NoRestrictions = 0,
    [Display(Name = "1000")]
    V1000 = 1000,
    [Display(Name = "5000")]
    V5000 = 5000
}

public enum SettingsOpenChartType
{
    [Display(Name = "Новые графики")]
    SimpleGraph,
    [Display(Name = "Устаревшие графики")]
    GraphX,
    [Display(Name = "Спрашивать каждый раз")]
    AskUser
}

public enum SettingsGridFontFamily
{
    [Display(Name = "Roboto (обычный шрифт)")]
    Roboto,
    [Display(Name = "Roboto Mono (моноширинный)")]
    RobotoMono,
    [Display(Name = "Consolas (моноширинный)")]
    Consolas,
    [Display(Name = "Courier New (моноширинный)")]
    CourierNew
}

/// <summary>
/// Once1Second is 0, so an unset setting and the GetTimeSpan fallback both give one second.
/// </summary>
public enum SettingsTelemetryUpdateFrequency
{
    [Display(Name = "Раз в секунду")]
    Once1Second,
    [Display(Name = "Раз в 2 секунды")]
    Once2Seconds,
    [Display(Name = "Раз в 5 секунд")]
    Once5Seconds,
    [Display(Name = "Раз в 10 секунд")]
    Once10Seconds
}
/// <summary>
/// The stored values 0, 1 and 2 are indexes, not minutes. GetIntervalInMinutes converts them:
/// Once10Minutes is stored as 2 but yields 10.
/// </summary>
public enum SettingsTelemetryInfoUpdateFrequency
{
    [Display(Name = "Не обновлять")]
    Never = 0,
    [Display(Name = "Раз в минуту")]
    Once1Minute = 1,
    [Display(Name = "Раз в 10 минут")]
    Once10Minutes = 2
}

/// <summary>
/// Both conversions end with a discard arm, so out-of-range casts still get a result. Once1Second
/// has no arm of its own and reaches the one-second result through that fallback. Stored value and
/// minutes agree only for Once1Minute, where both are 1.
/// </summary>
public static class SettingsFrequencyExtensions
{
    /// <summary>
    /// Unknown values give a 1 second period, never an exception.
    /// </summary>
    public static TimeSpan GetTimeSpan(this SettingsTelemetryUpdateFrequency frequency) => frequency switch
    {
        SettingsTelemetryUpdateFrequency.Once2Seconds => TimeSpan.FromSeconds(2),
        SettingsTelemetryUpdateFrequency.Once5Seconds => TimeSpan.FromSeconds(5),
        SettingsTelemetryUpdateFrequency.Once10Seconds => TimeSpan.FromSeconds(10),
        _ => TimeSpan.FromSeconds(1)
    };

    /// <summary>
    /// Minutes; Never and unknown values give 0 (no periodic refresh).
    /// </summary>
    public static int GetIntervalInMinutes(this SettingsTelemetryInfoUpdateFrequency frequency) => frequency switch
    {
        SettingsTelemetryInfoUpdateFrequency.Once1Minute => 1,
        SettingsTelemetryInfoUpdateFrequency.Once10Minutes => 10,
        _ => 0
    };
}


public enum SettingsCornerLocation
{
    /// <summary>
    /// Numbering starts at 1, so default(SettingsCornerLocation) is 0 and names no corner.
    /// </summary>
    [Display(Name = "Верхний левый угол")]
    TopLeft = 1,
    [Display(Name = "Верхний правый угол")]
    TopRight = 2,
    [Display(Name = "Нижний левый угол")]
    BottomLeft = 3,
    [Display(Name = "Нижний правый угол")]
    BottomRight = 4
}

public enum SettingsToastType
{
    [Display(Name = "Не отображать")]
    None,
    [Display(Name = "Системные уведомления")]
    System
}

public enum SettingsExcelColorHighlightType
{
    [Display(Name = "Не выделять")]
    None,
    [Display(Name = "Цвет текста")]
    Stroke,
    [Display(Name = "Цвет заливки")]
    Fill
}

/// <summary>
/// None is 0 and Imp0 through Imp3 are 1 through 4, which is the opposite order from
/// TmAlertImportance. There Imp3 is 0, so casting TmAlertImportance.Imp3 to this enum by number
/// gives None, not Imp3.
/// </summary>
public enum SettingsTableAnalogColorImportance
{
    [Display(Name = "Никогда")]
    None,
    [Display(Name = "Оперативного состояния")]
    Imp0,
    [Display(Name = "Предупредительная 2")]
    Imp1,
    [Display(Name = "Предупредительная 1")]
    Imp2,
    [Display(Name = "Аварийная")]
    Imp3
}

/// <summary>
/// Same names and numbers as SettingsTableAnalogColorImportance, so a numeric cast between the two
/// keeps each name.
/// </summary>
public enum SettingsSchemeAnalogColorImportance
{
    [Display(Name = "Никогда")]
    None,
    [Display(Name = "Оперативного состояния")]
    Imp0,
    [Display(Name = "Предупредительная 2")]
    Imp1,
    [Display(Name = "Предупредительная 1")]
    Imp2,
    [Display(Name = "Аварийная")]
    Imp3
}

public enum SettingsSchemeMarkOperLockStatus
{
    /// <summary>
    /// The label of each member matches its value: Off is 0 and On is 1.
    /// </summary>
    [Display(Name = "0")]
    Off,
    [Display(Name = "1")]
    On
}

public enum SettingsSchemeMarksScale
{
    /// <summary>
    /// Each value equals the percentage in its label: Scale140 is 140.
    /// </summary>
    [Display(Name = "60%")]
    Scale60 = 60,
    [Display(Name = "100%")]
    Scale100 = 100,
    [Display(Name = "140%")]
    Scale140 = 140
}

public enum SettingsSchemeUnackedStyle
{
    [Display(Name = "Не выделять")]
    None,
    [Display(Name = "Мерцающая красная подложка")]
    BlinkingRedBackground,
    [Display(Name = "Мерцающая красная граница")]
    BlinkingRedBorder,
    [Display(Name = "Красная граница")]
    ConstantRedBorder,
    [Display(Name = "Мерцающая жёлтая подложка")]
    BlinkingYellowBackground
}

public enum SettingsSchemeStartupLocation
{
    [Display(Name = "В левом верхнем углу (или как сохранено)")]
    TopLeft,
    [Display(Name = "По центру (если меньше окна)")]
    Center,
    [Display(Name = "По центру (+масштаб по окну)")]
    CenterFitToWindow
}

public enum SettingsSchemeLineStyle
{
    [Display(Name = "Сплошная линия")]
    SolidLine,
    [Display(Name = "Пунктирная линия")]
    DashLine,
    [Display(Name = "Штриховая линия")]
    DotLine,
    [Display(Name = "Штрихпунктирная линия")]
    DashDotLine
}

/// <summary>
/// Raldeza, the last member, has no Display name and takes the next number, 10.
/// </summary>
public enum SettingsSchemeBreakerStyle
{
    [Display(Name = "Квадрат (ФСК)")]
    DefaultSquare,
    [Display(Name = "Ромб")]
    Diamond,
    [Display(Name = "Квадрат (красный - зеленый)")]
    SquareRedGreen,
    [Display(Name = "Квадрат (зеленый - красный)")]
    SquareGreenRed,
    [Display(Name = "Круг")]
    Circle,
    [Display(Name = "Квадрат (прозрачный - красный)")]
    SquareTransparentRed,
    [Display(Name = "Круг (прозрачный - красный)")]
    CircleTransparentRed,
    [Display(Name = "Ромб (прозрачный - красный)")]
    DiamondTransparentRed,
    [Display(Name = "Перпендикулярный нож")]
    Knife,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    Raldeza,
}

public enum SettingsSchemeLoadBreakerStyle
{
    [Display(Name = "Аналогично выключателю")]
    Breaker,
    [Display(Name = "Треугольник")]
    Triangle,
    [Display(Name = "Ромб+пластины (зеленый - красный)")]
    DiamondWithConnectorsGreenRed,
    [Display(Name = "Поворотный нож и два кружка")]
    KnifeTwoCircles,
    [Display(Name = "Ромб (прозрачный - красный)")]
    DiamondTransparentRed,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    [Display(Name = "Ромб+пластины (красный - зеленый)")]
    DiamondWithConnectorsRedGreen,
    [Display(Name = "Ромб+пластины+нож (Модус)")]
    DiamondKnifeModusLike,
    /// <summary>
    /// Default is 8, not 0, so an unset value is Breaker. Default and Raldeza (9) have no Display
    /// name.
    /// </summary>
    Default,
    Raldeza,
}

public enum SettingsSchemeDrawoutStyle
{
    [Display(Name = "По умолчанию (ФСК)")]
    Default,
    [Display(Name = "Альтернативный")]
    Special,
    [Display(Name = "Тележка в ремонте сбоку (Модус)")]
    ModusLike,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    /// <summary>
    /// The members from Ours (4) through CellMaintenance (11), eight in all, have no Display name.
    /// </summary>
    Ours,
    Raldeza,
    SimulateFuse,
    SimulateFuseRaldeza,
    ClassicPlus,
    ClassicMinus,
    CellCheckup,
    CellMaintenance,
}

public enum SettingsSchemeGroundDisconnectorStyle
{
    [Display(Name = "Перпендикулярный нож (ФСК)")]
    Knife,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    /// <summary>
    /// Raldeza is 2 and Default is 3, so an unset value is Knife, not Default. Neither Raldeza nor
    /// Default has a Display name.
    /// </summary>
    Raldeza,
    Default,
}

public enum SettingsSchemeDisconnectorStyle
{
    [Display(Name = "Перпендикулярный нож (ФСК)")]
    Knife,
    [Display(Name = "Поворотный нож и кружок")]
    KnifeCircle,
    [Display(Name = "Цилиндр (зеленый - красный)")]
    CylinderGreenRed,
    [Display(Name = "Поворотный нож и два кружка")]
    KnifeTwoCircles,
    [Display(Name = "Цилиндр (прозрачный - красный)")]
    CylinderTransparentRed,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    [Display(Name = "Большой нож (красный - зеленый)")]
    KnifeRedGreen,
    /// <summary>
    /// Raldeza, with no Display name, takes 7.
    /// </summary>
    Raldeza,
}

public enum SettingsSchemeFuseDisconnectorStyle
{
    [Display(Name = "По умолчанию (ФСК)")]
    Default,
    [Display(Name = "СТО Газпром")]
    Gazprom,
    /// <summary>
    /// Raldeza, with no Display name, takes 2.
    /// </summary>
    Raldeza,
}

public enum SettingsSchemePointBusBarStyle
{
    [Display(Name = "По умолчанию (ФСК)")]
    Default,
    [Display(Name = "С контуром цвета шины")]
    WithBorder
}

public enum SettingsSchemeValveStyle
{
    [Display(Name = "Вентиль (ФСК)")]
    Default,
    [Display(Name = "Вентиль (черный - зеленый)")]
    BlackGreen,
    [Display(Name = "Вентиль (красный - зеленый)")]
    RedGreen,
    [Display(Name = "Вентиль (зеленый - красный)")]
    GreenRed
}
