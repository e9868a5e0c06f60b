using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Utils
{
  public static class TmDataTypesExtensions
  {
    /// <summary>The TmType of a server data type code (0x8000 status, 0x8001/0x8002 analog, 0x8004 accum).</summary>
    public static TmType ToTmType(this TmNativeDefs.TmDataTypes dataType) => dataType switch
    {
      TmNativeDefs.TmDataTypes.Status => TmType.Status,
      TmNativeDefs.TmDataTypes.Analog or TmNativeDefs.TmDataTypes.AnalogInteger => TmType.Analog,
      TmNativeDefs.TmDataTypes.Accum => TmType.Accum,
      _ => TmType.Unknown,
    };
  }
}
