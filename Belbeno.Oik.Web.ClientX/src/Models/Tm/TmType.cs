namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// Group and retro kinds sit 10 and 20 above their base kind, for example Status 1, StatusGroup 11,
/// RetroStatus 21.
/// </summary>
public enum TmType
{
    Unknown = 0,
    Status = 1,
    Analog = 2,
    Accum = 3,
    Channel = 4,
    Rtu = 5,
    StatusGroup = 11,
    AnalogGroup = 12,
    AccumGroup = 13,
    RetroStatus = 21,
    RetroAnalog = 22,
    RetroAccum = 23
}
