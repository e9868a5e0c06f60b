/*
 * Holds the shared enumerations and small interfaces for scheme elements. CimBindingType numbers
 * every binding kind explicitly from -1 to 28 and gives most kinds a Description label.
 * FitToDimension and LabelPosition start at 1, so their zero value names no member. The interfaces
 * split element behaviour into narrow roles: set-only geometry for figures, point lists, and
 * default device state. Analog text and colour refresh, resizing and topology updates are separate
 * roles. Code can therefore drive any element through just the role it needs.
 */
using SkiaSharp;
using Svg.Skia;
using System.Buffers;
using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

public enum CimSchemeLevel
{
    None,
    Substation,
    SubstationPart
}

public enum CimBindingType
{
    /// <summary>
    /// None is -1, outside the labelled range, so an unset binding can never collide with
    /// DeprecatedTmTag at 0.
    /// </summary>
    None = -1,

    [Description("УСТАРЕЛО")]
    DeprecatedTmTag = 0,
    [Description("ТЕХ данные")]
    TechParam = 1,
    [Description("ТЕХ документ")]
    DocumentTech = 2,
    [Description("ОБР документ")]
    DocumentOperLock = 3,
    [Description("Осн. сигнал")]
    MainTmStatus = 4,
    [Description("Осн. измерение")]
    MainTmAnalog = 5,
    [Description("Ссылка на элемент")]
    ParentTob = 6,
    [Description("ОБР")]
    TmOperLock = 7,
    [Description("ИЗМ")]
    TmMeasurement = 8,
    [Description("ОМП")]
    TmDamageLocation = 9,
    [Description("ТЕХ")]
    TmTechParam = 10,
    [Description("РЗА")]
    TmRelayProtection = 11,
    [Description("РЕЖ")]
    TmRegime = 12,
    [Description("РЗА документ")]
    DocumentRelayProtection = 13,
    [Description("Документ - контекстное меню")]
    DocumentForContextMenu = 14,
    [Description("Документ - левая кнопка (в текущей вкладке)")]
    DocumentForClickThisTab = 15,
    [Description("ДЕБЛОК")]
    TmEmergencyDelock = 16,
    [Description("Запуск программы - контекстное меню")]
    ProcessForContextMenu = 17,
    [Description("Запуск программы - левая кнопка мыши")]
    ProcessForClick = 18,
    [Description("ПЗ ОБР")]
    TmGroundOperLock = 19,
    [Description("ПЗ ОБР документ")]
    DocumentGroundOperLock = 20,
    [Description("Документ - левая кнопка (в новой вкладке)")]
    DocumentForClickNewTab = 21,
    [Description("Документ - левая кнопка (во всплывающем окне)")]
    DocumentForClickOverview = 22,
    [Description("Переход на другой элемент")]
    Hyperlink = 23,
    [Description("Вызов функции дорасчета - контекстное меню")]
    CalcScriptForContextMenu = 24,
    [Description("Вызов функции дорасчета - левая кнопка мыши")]
    CalcScriptForClick = 25,
    [Description("Осн. интегральное измерение")]
    MainTmAccum = 26,
    [Description("Документ - левая кнопка (в уникальной вкладке)")]
    DocumentForClickUniqueTab = 27,
    /// <summary>
    /// FileDownload is the only member from 0 upward that has no Description label.
    /// </summary>
    FileDownload = 28,
}

public enum FitToDimension
{
    /// <summary>
    /// The numbering starts at 1, so default(FitToDimension) is 0 and matches no member.
    /// </summary>
    Width = 1,
    Height = 2,
    Window = 3
}

/// <summary>
/// The nine positions form a 3×3 grid numbered row by row: value = (row − 1) × 3 + column. For
/// example, MiddleRight is row 2, column 3, giving (2 − 1) × 3 + 3 = 6. Zero is unnamed, so an
/// unset byte matches no position.
/// </summary>
public enum LabelPosition : byte
{
    TopLeft = 1,
    TopCenter = 2,
    TopRight = 3,
    MiddleLeft = 4,
    MiddleCenter = 5,
    MiddleRight = 6,
    BottomLeft = 7,
    BottomCenter = 8,
    BottomRight = 9
}

/// <summary>
/// Only setters are exposed, so a caller can push stroke weight and figure size into an element but
/// cannot read them back through this interface.
/// </summary>
public interface IFigureElement
{
    byte Weight { set; }
    int FigureWidth { set; }
    int FigureHeight { set; }
}

public interface IXyComplexElement
{
    /// <summary>
    /// Set-only, so the point list is handed to the element and cannot be read back through this
    /// interface.
    /// </summary>
    List<Util.Xy> Xy { set; }
}

/// <summary>
/// An element placed by its centre (X, Y); the others are placed by their corners.
/// </summary>
public interface IXyElement
{
}

/// <summary>
/// A grounding device: its normal-off mark has its own visibility setting.
/// </summary>
public interface IGroundingDeviceElement
{
}

public interface IDeviceElement
{
    /// <summary>
    /// Set-only flag that gives the device its default on state.
    /// </summary>
    bool IsOnByDefault { set; }
}

/// <summary>
/// MainText is the only readable member. UpdateText recomputes the element's text, and
/// UpdateColorIfChanged takes the candidate colour as an SKColor.
/// </summary>
public interface IAnalogElement
{
    string MainText { get; }
    void UpdateText();
    void UpdateColorIfChanged(SKColor newColor);
}

public interface IResizableElement
{
    /// <summary>
    /// Resize takes no arguments, so the element must work out its new size from its own state.
    /// </summary>
    void Resize();
}

public interface IDependableOnTopologyElement
{
    /// <summary>
    /// Called to make the element refresh whatever it derives from topology. It takes no arguments.
    /// </summary>
    void UpdateTopology();
}
