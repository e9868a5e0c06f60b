namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// Access rights of a TM server user, as the server grants them.
/// </summary>
[Flags]
public enum TmAccessRights : uint
{
    None = 0,
    Read = 0x0001,
    SetStatus = 0x0002,
    SetAnalog = 0x0004,
    Acknowledge = 0x0008,
    Telecontrol = 0x0010,
    Teleregulation = 0x0020,
    ChangeFlags = 0x0040,
    Admin = 0x8000,
}
