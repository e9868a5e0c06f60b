using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Native.Interfaces;

public static class TmNativeDefsExtensions
{
    /// <summary>
    /// The library's TM type of a native data type.
    /// </summary>
    public static TmType ToTmType(this TmNativeDefs.TmDataTypes type) => type switch
    {
        TmNativeDefs.TmDataTypes.Status => TmType.Status,
        TmNativeDefs.TmDataTypes.Analog or TmNativeDefs.TmDataTypes.AnalogInteger => TmType.Analog,
        TmNativeDefs.TmDataTypes.Accum => TmType.Accum,
        _ => TmType.Unknown,
    };
}
