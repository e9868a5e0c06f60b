namespace Belbeno.Oik.Web.Shared.Models;

/// <summary>
/// The signed-in user's rights, as the API puts them into the token's "permissions" claim and the
/// client reads them (an anonymous session gets every bit).
/// </summary>
[Flags]
public enum UserPermissions : ulong
{
    None = 0,
    Tm = 1UL << 0,
    Retro = 1UL << 1,
    Events = 1UL << 2,
    Ack = 1UL << 3,
    SetStatus = 1UL << 4,
    SetAnalog = 1UL << 5,
    Telecontrol = 1UL << 6,
    ReadAllDocuments = 1UL << 7,
    ReadCollectiveDocuments = 1UL << 8,
    ReadGroupDocuments = 1UL << 9,
    BlockManually = 1UL << 10,
    GetAlertStatus = 1UL << 11,
    Alert_Ack = 1UL << 12,
    SendCommand = 1UL << 13,
    ToggleAutQuitl = 1UL << 14,
    SetManualValue = 1UL << 15,
    ChangeTapNeutral = 1UL << 16,
    PlacardForeverBlue = 1UL << 17,
    TelecontrolWithoutControlScript = 1UL << 18,
    ManualCommands = 1UL << 19,
    ManualAnalogCommands = 1UL << 20,
    ManuallyBlocking = 1UL << 21,
    TmTagManualAck = 1UL << 22,
    TmTagManualSet = 1UL << 23,
    TmAnalogManualSet = 1UL << 24,
    TmTagControlExecution = 1UL << 25,
}
