using System.Collections;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Rights of a TM user, by their index in the user's rights string. Old names (the server's
  /// right names) and new names (the client's) of one right are aliases.
  /// </summary>
  public enum TmUserPermissions
  {
    Telecontrol = 0,
    CONTR_HEAD = Telecontrol,
    Ack = 1,
    AckSignal = Ack,
    ACKNOWLEDGE = Ack,
    SimulateStatusChanges = 2,
    SetData = SimulateStatusChanges,
    SET_STATUS = SimulateStatusChanges,
    SetAnalogManually = 3,
    SET_ANALOG = SetAnalogManually,
    BlockManually = 4,
    BLOCKING = BlockManually,
    ReadAllDocuments = 5,
    ALL_DOCUMENTS = ReadAllDocuments,
    DocumentCollectiveAccess = 6,
    ADMIN = DocumentCollectiveAccess,
    DocumentGroupAccess = 7,
    ARCHIVATION = DocumentGroupAccess,
    GroupTelecontrol = 8,
    ExecuteScriptTelecontrols = 9,
    TelecontrolBypassScripts = 10,
    SimulateGroupStatusChanges = 11,
    SetGroupAnalogManually = 12,
    UpdateAlarms = 13,
    EditGlobalClientSettings = 14,
    DocumentCollectiveModification = 15,
    DocumentGroupModification = 16,
    DocumentCollectiveRemoval = 17,
    DocumentGroupRemoval = 18,
  }

  /// <summary>What the server lets this connection do at all.</summary>
  [System.Flags]
  public enum TmSecurityAccessFlags : uint
  {
    None = 0,
    AccessTm = 0x01,
    AccessSetStatus = 0x02,
    AccessSetAnalog = 0x04,
    AccessTelecontrol = 0x08,
    AccessRetro = 0x10,
    AccessEvents = 0x20,
  }

  /// <summary>The logged-in TM user: id, group, name, category and rights.</summary>
  public class TmUserInfo
  {
    private readonly BitArray _rights;

    public int Id { get; }
    public int GroupId { get; }
    public string Name { get; }
    public string Category { get; }

    /// <param name="rights">The rights string: character i is '1' when right i is granted.</param>
    public TmUserInfo(int id, string name, string category, int groupId, string rights)
    {
      Id = id;
      Name = name ?? string.Empty;
      Category = category ?? string.Empty;
      GroupId = groupId;
      rights ??= string.Empty;
      _rights = new BitArray(rights.Length);
      for (var i = 0; i < rights.Length; i++)
      {
        _rights[i] = rights[i] == '1';
      }
    }

    public bool HasAccess(TmUserPermissions permission)
    {
      var index = (int)permission;
      return index >= 0 && index < _rights.Length && _rights[index];
    }
  }
}
