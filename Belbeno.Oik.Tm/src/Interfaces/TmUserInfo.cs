namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Rights of a TM user, one bit each: bit i is character i of the user's rights string.
  /// Old names (the server's right names) and new names (the client's) of one right are aliases.
  /// </summary>
  [System.Flags]
  public enum TmUserPermissions : uint
  {
    None = 0,
    Telecontrol = 1u << 0,
    CONTR_HEAD = Telecontrol,
    Ack = 1u << 1,
    AckSignal = Ack,
    ACKNOWLEDGE = Ack,
    SimulateStatusChanges = 1u << 2,
    SetData = SimulateStatusChanges,
    SET_STATUS = SimulateStatusChanges,
    SetAnalogManually = 1u << 3,
    SET_ANALOG = SetAnalogManually,
    BlockManually = 1u << 4,
    BLOCKING = BlockManually,
    ReadAllDocuments = 1u << 5,
    ALL_DOCUMENTS = ReadAllDocuments,
    DocumentCollectiveAccess = 1u << 6,
    ADMIN = DocumentCollectiveAccess,
    DocumentGroupAccess = 1u << 7,
    ARCHIVATION = DocumentGroupAccess,
    GroupTelecontrol = 1u << 8,
    ExecuteScriptTelecontrols = 1u << 9,
    TelecontrolBypassScripts = 1u << 10,
    SimulateGroupStatusChanges = 1u << 11,
    SetGroupAnalogManually = 1u << 12,
    UpdateAlarms = 1u << 13,
    EditGlobalClientSettings = 1u << 14,
    DocumentCollectiveModification = 1u << 15,
    DocumentGroupModification = 1u << 16,
    DocumentCollectiveRemoval = 1u << 17,
    DocumentGroupRemoval = 1u << 18,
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
    public int Id { get; }
    public int GroupId { get; }
    public string Name { get; }
    public string Category { get; }
    public TmUserPermissions Permissions { get; }

    public TmUserInfo(int id, string name, string category, int groupId, TmUserPermissions permissions)
    {
      Id = id;
      Name = name ?? string.Empty;
      Category = category ?? string.Empty;
      GroupId = groupId;
      Permissions = permissions;
    }

    /// <param name="rights">The rights string: character i is '1' when right i is granted.</param>
    public TmUserInfo(int id, string name, string category, int groupId, string rights)
      : this(id, name, category, groupId, ParseRights(rights))
    {
    }

    /// <summary>True when the user holds every right asked for.</summary>
    public bool HasAccess(TmUserPermissions permissions) => (Permissions & permissions) == permissions;

    public static TmUserPermissions ParseRights(string rights)
    {
      var result = TmUserPermissions.None;
      for (var i = 0; i < (rights?.Length ?? 0) && i < 32; i++)
      {
        if (rights[i] == '1')
        {
          result |= (TmUserPermissions)(1u << i);
        }
      }
      return result;
    }
  }
}
