/*
 * Static helpers that turn telemetry values into display text. Importance levels map to CSS
 * background classes and localized names. Flags and pseudo-flags map to localized titles, and
 * delta item types map to type names. A helper also decodes Base64 text stored in code page 1251.
 * Unrecognized inputs give an empty string.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Utils;

public static class TmPresentationUtil
{
    #region TmTag presentation

    /// <summary>
    /// Importance 0 to 3 maps to background colour classes, where the leading "!" marks a Tailwind
    /// class as important; null or any other value gives no class.
    /// </summary>
    public static string GetTmImportanceClass(int? imp) =>
        imp switch
        {
            0 => "!bg-green-500",
            1 => "!bg-blue-500",
            2 => "!bg-yellow-500",
            3 => "!bg-red-500",
            _ => "",
        };

    /// <summary>
    /// Arms are tried in order, so LevelA to LevelD get status-specific names only when type is
    /// Status and fall through to the generic level names otherwise. For example, LevelB with
    /// TmType.Analog gives the generic LevelB text. HasAlarm uses the analog text for every type,
    /// and flags not listed give an empty string.
    /// </summary>
    public static string GetTmFlagName(TmFlags flag, TmType type) =>
        flag switch
        {
            TmFlags.Unreliable => L.Tm__TmTag_Flag_Unreliable,
            TmFlags.Invalid => L.Tm__TmTag_Flag_Invalid,
            TmFlags.ResChan => L.Tm__TmTag_Flag_ResChannel,
            TmFlags.Requested => L.Tm__TmTag_Flag_Requested,
            TmFlags.ManualBlocked => L.Tm__TmTag_Flag_ManuallyBlocked,
            TmFlags.ManualSet => L.Tm__TmTag_Flag_ManuallySet,
            TmFlags.Abnormal => L.Tm__TmTag_Flag_Abnormal,
            TmFlags.HasAlarm => L.Tm__TmAnalog_Flag_HasAlarm,
            // Status specific flags
            TmFlags.LevelA when type == TmType.Status => L.Tm__TmStatus_Flag_LevelA,
            TmFlags.LevelB when type == TmType.Status => L.Tm__TmStatus_Flag_LevelB,
            TmFlags.LevelC when type == TmType.Status => L.Tm__TmStatus_Flag_LevelC,
            TmFlags.LevelD when type == TmType.Status => L.Tm__TmStatus_Flag_LevelD,
            TmFlags.Inverted => L.Tm__TmTag_Flag_Inverted,
            TmFlags.LevelA => L.Tm__TmTag_Flag_LevelA,
            TmFlags.LevelB => L.Tm__TmTag_Flag_LevelB,
            TmFlags.LevelC => L.Tm__TmTag_Flag_LevelC,
            TmFlags.LevelD => L.Tm__TmTag_Flag_LevelD,
            // Nothing to show
            _ => string.Empty,
        };

    /// <summary>The image name of an analog's flag (assets/images/flags/Flag{name}.png).</summary>
    public static string GetTmAnalogFlagIcon(TmFlags flag) => flag.ToString();

    /// <summary>
    /// This always passes TmType.Analog, so level flags get the generic names rather than the
    /// status ones.
    /// </summary>
    public static string GetTmAnalogFlagTitle(TmFlags flag) => GetTmFlagName(flag, TmType.Analog);

    /// <summary>
    /// Only HasTmProviders has a title; every other pseudo-flag gives an empty string.
    /// </summary>
    public static string GetPseudoFlagTitle(PseudoFlags flag) =>
        flag switch
        {
            PseudoFlags.HasTmProviders => L.Tm__TmTag_PseudoFlag_HasTelemetrySource,
            _ => string.Empty,
        };

    /// <summary>
    /// Importance outside 0 to 3 gives an empty string; useShort picks the abbreviated resource
    /// instead of the full one.
    /// </summary>
    public static string ImportanceToName(int importance, bool useShort = false) =>
        importance switch
        {
            0 => useShort
                ? L.Tm__TmEventImp_Short_0
                : L.Tm__TmEventImp_0,
            1 => useShort
                ? L.Tm__TmEventImp_Short_1
                : L.Tm__TmEventImp_1,
            2 => useShort
                ? L.Tm__TmEventImp_Short_2
                : L.Tm__TmEventImp_2,
            3 => useShort
                ? L.Tm__TmEventImp_Short_3
                : L.Tm__TmEventImp_3,
            _ => string.Empty,
        };

    /// <summary>
    /// Both accumulator kinds share one name, and both analog kinds share another.
    /// </summary>
    public static string DeltaItemTypeToName(DeltaItemTypes type) =>
        type switch
        {
            DeltaItemTypes.TelemetryAccum or DeltaItemTypes.ClientAccum => L.Tm__Types_Accum,
            DeltaItemTypes.TelemetryAnalogValue or DeltaItemTypes.TelemetryAnalog =>
                L.Tm__Types_Analog,
            DeltaItemTypes.TelemetryStatus => L.Tm__Types_Status,
            DeltaItemTypes.TeleControl => L.Tm__Types_Telecontrol,
            DeltaItemTypes.String => L.Tm__Types_String,
            _ => string.Empty,
        };

    #endregion

    #region Various

    /// <summary>
    /// Decode WIN-1251 Base64 string
    /// </summary>
    /// <param name="encoded">Win-1251 encoded string coded as base64</param>
    public static string DecodeWin1251Base64String(string encoded)
    {
        // Text that is not valid Base64 throws a FormatException here.
        var base64EncodedBytes = Convert.FromBase64String(encoded);
        // On .NET Core, code page 1251 is available only after an encoding provider such as
        // CodePagesEncodingProvider has been registered; otherwise GetEncoding throws.
        return System.Text.Encoding.GetEncoding(1251).GetString(base64EncodedBytes);
    }

    #endregion
}
