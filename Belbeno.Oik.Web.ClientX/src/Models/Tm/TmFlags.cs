namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// The flags of a TM point, with the TM server's bit values (the API sends them as a number).
/// </summary>
[Flags]
public enum TmFlags
{
    None = 0,
    Unreliable = 0x0000_0001,
    Invalid = 0x0000_0002,
    Abnormal = 0x0000_0004,
    ManuallyBlocked = 0x0000_0008,
    ManuallySet = 0x0000_0010,
    Requested = 0x0000_0020,
    ResChannel = 0x0000_0040,
    Unacked = 0x0000_0080,
    /// <summary>Analog: alarm level 1; status: extra flag 1.</summary>
    LevelA = 0x0000_0100,
    /// <summary>Analog: alarm level 2; status: extra flag 2.</summary>
    LevelB = 0x0000_0200,
    /// <summary>Analog: alarm level 3; status: extra flag 3.</summary>
    LevelC = 0x0000_0400,
    /// <summary>Analog: alarm level 4; status: extra flag 4.</summary>
    LevelD = 0x0000_0800,
    /// <summary>Status: APS; analog: has teleregulation.</summary>
    StatusAps = 0x0000_1000,
    TmCtrlPresent = 0x0000_2000,

    /// <summary>The flags the client shows.</summary>
    KnownFlags = Unreliable | Invalid | Abnormal | ManuallyBlocked | ManuallySet | Requested | ResChannel | Unacked
                 | LevelA | LevelB | LevelC | LevelD | StatusAps | TmCtrlPresent,
}
