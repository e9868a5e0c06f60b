using System;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// The names scripts of the CIM scheme use for element properties and functions: a property by
/// its name in any case, a function by its name with a lower-case first letter.
/// </summary>
public static class SchemeScriptProperties
{
    public static bool TryParseProperty(string name, out SchemeScriptProp prop) =>
        Enum.TryParse(name, true, out prop) && Enum.IsDefined(prop);

    public static string ToLowerFirstChar(this SchemeScriptFn fn) =>
        Enum.GetName(fn) is { Length: > 0 } name ? char.ToLowerInvariant(name[0]) + name[1..] : string.Empty;
}

/// <summary>
/// The telemetry flags a CIM scheme script sees as named int constants (tmFlagUnreliable, ...).
/// </summary>
public static class SchemeScriptTmFlags
{
    public static readonly (string Name, TmFlags TmFlag)[] KnownFlags =
        new (SchemeScriptTmFlag Flag, TmFlags TmFlag)[]
        {
            (SchemeScriptTmFlag.TmFlagUnreliable, TmFlags.Unreliable),
            (SchemeScriptTmFlag.TmFlagInvalid, TmFlags.Invalid),
            (SchemeScriptTmFlag.TmFlagAbnormal, TmFlags.Abnormal),
            (SchemeScriptTmFlag.TmFlagManuallyBlocked, TmFlags.ManuallyBlocked),
            (SchemeScriptTmFlag.TmFlagManuallySet, TmFlags.ManuallySet),
            (SchemeScriptTmFlag.TmFlagLevel1, TmFlags.LevelA),
            (SchemeScriptTmFlag.TmFlagLevel2, TmFlags.LevelB),
            (SchemeScriptTmFlag.TmFlagLevel3, TmFlags.LevelC),
            (SchemeScriptTmFlag.TmFlagLevel4, TmFlags.LevelD),
            (SchemeScriptTmFlag.TmFlagUnacked, TmFlags.Unacked),
        }.Select(f => (char.ToLowerInvariant(f.Flag.ToString()[0]) + f.Flag.ToString()[1..], f.TmFlag)).ToArray();
}
