namespace Belbeno.Oik.Web.Shared.Models;

/// <summary>
/// The signed-in user's rights, as the API puts them into the token's "permissions" claim and the
/// client reads them (an anonymous session gets every bit). The client's names for a right the API
/// already names are the same bit.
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
    GetAlertStatus = Events,
    Alert_Ack = Ack,
    SendCommand = 1UL << 11,
    ToggleAutQuitl = 1UL << 12,
    SetManualValue = 1UL << 13,
    ChangeTapNeutral = 1UL << 14,
    PlacardForeverBlue = 1UL << 15,
    TelecontrolWithoutControlScript = 1UL << 16,
    ManualCommands = SetStatus,
    ManualAnalogCommands = SetAnalog,
    ManuallyBlocking = BlockManually,
    TmTagManualAck = Ack,
    TmTagManualSet = SetStatus,
    TmAnalogManualSet = SetAnalog,
    TmTagControlExecution = Telecontrol,
}
