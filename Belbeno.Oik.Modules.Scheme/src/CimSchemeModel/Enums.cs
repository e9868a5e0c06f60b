/*
 * Holds the small enumerations the CIM scheme model shares: label anchor positions, placard check
 * outcomes, the function, property and flag names used by scheme scripts, and search query kinds.
 * Some members carry a Description attribute holding text for the user. Members without explicit
 * values are numbered from zero in declaration order.
 */
using System.ComponentModel;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    /// <summary>
    /// Numbered row by row from 1, so BottomCenter = 8 gives row (8 - 1) / 3 = 2 and column (8 - 1)
    /// % 3 = 1. Zero is no named position.
    /// </summary>
    public enum LabelPosition : byte
    {
        TopLeft      = 1,
        TopCenter    = 2,
        TopRight     = 3,
        MiddleLeft   = 4,
        MiddleCenter = 5,
        MiddleRight  = 6,
        BottomLeft   = 7,
        BottomCenter = 8,
        BottomRight  = 9
    }

    /// <summary>
    /// Only the failing results carry a Description with a message to show.
    /// </summary>
    public enum SchemePlacardValidationResult
    {
        Ok,

        [Description("Для заземления требуется обязательно указывать номер!")]
        GroundWithNoIndex,

        [Description("Данный номер уже используется на другом плакате!")]
        NonUniqueIndex
    }

    /// <summary>
    /// Values follow declaration order, so inserting a member changes the number of every later
    /// one.
    /// </summary>
    public enum SchemeScriptFn
    {
        AllowTelecontrol,
        InvokeUpdateOnScaleChanged,
        GetCurrentScale,
        SetProperty,
        GetProperty,
        InitTmStatus,
        InitTmStatusMain,
        InitTmAnalog,
        InitTmAnalogMain,
        GetTmStatus,
        IsTmStatusOn,
        IsTmStatusFlagRaised,
        GetTmAnalog,
        GetTmAnalogValueString,
        IsTmAnalogFlagRaised,
        Telecontrol,
        TelecontrolByAddr,
        SwitchTmStatus,
        SetTmStatus,
        SetTmStatusByAddr,
        RaiseTmStatusFlag,
        RaiseTmStatusFlagByAddr,
        ClearTmStatusFlag,
        ClearTmStatusFlagByAddr,
        TeleregulateByStepUp,
        TeleregulateByStepUpByAddr,
        TeleregulateByStepDown,
        TeleregulateByStepDownByAddr,
        TeleregulateByCode,
        TeleregulateByCodeByAddr,
        TeleregulateByValue,
        TeleregulateByValueByAddr,
        SetTmAnalog,
        SetTmAnalogByAddr,
        RaiseTmAnalogFlag,
        RaiseTmAnalogFlagByAddr,
        ClearTmAnalogFlag,
        ClearTmAnalogFlagByAddr,
        ShowToast,
        ShowToastError,
        Alert,
        Confirm,
        Prompt,
        LogDebug,
        WriteToFile,
        ReadFromFile,
        DeleteFile,
        Update
    }

    public enum SchemeScriptProp
    {
        Z,
        X,
        Y,
        X1,
        X2,
        Y1,
        Y2,
        IsMirrored,
        RotateAngle,
        Scale,
        Color,
        BgColor,
        BorderColor,
        Text,
        IsHidden
    }

    public enum SchemeScriptTmFlag
    {
        TmFlagUnreliable,
        TmFlagInvalid,
        TmFlagAbnormal,
        TmFlagManuallyBlocked,
        TmFlagManuallySet,
        TmFlagLevel1,
        TmFlagLevel2,
        TmFlagLevel3,
        TmFlagLevel4,
        TmFlagUnacked
    }

    /// <summary>
    /// Numbering starts at 1, so a default of zero is neither kind.
    /// </summary>
    public enum SearchSpecialQueryType
    {
        Id   = 1,
        Type = 2
    }
}
