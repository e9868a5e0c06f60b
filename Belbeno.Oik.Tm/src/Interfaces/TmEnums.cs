using System;
using System.ComponentModel;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Kind of a TM address. Numbers as the web client's mirror: group kinds are base plus 10,
  /// retro kinds base plus 20. Older names (TS/TI/TII, TC/TT, S/A/C...) are aliases of one value.
  /// </summary>
  public enum TmType
  {
    Unknown = 0,
    None = 0,
    Undefined = 0,
    Tm = 0,

    Status = 1,
    TmStatus = 1,
    TS = 1,
    TC = 1,
    ST = 1,
    S = 1,
    Digital = 1,

    Analog = 2,
    TmAnalog = 2,
    TI = 2,
    TT = 2,
    A = 2,
    Measurement = 2,
    Tlm = 2,

    Accum = 3,
    TmAccum = 3,
    TII = 3,
    TR = 3,
    C = 3,
    Accumulator = 3,

    Channel = 4,
    Rtu = 5,
    StatusGroup = 11,
    AnalogGroup = 12,
    AccumGroup = 13,
    RetroStatus = 21,
    RetroAnalog = 22,
    RetroAccum = 23,
  }

  /// <summary>
  /// Flags of a TM value (status, analog, accum). Old and new names of one flag are aliases.
  /// </summary>
  [Flags]
  public enum TmFlags : uint
  {
    None = 0,

    [Description("Недостоверность")]
    Unreliable = 0x0000_0001,
    Unrel = Unreliable,
    NotActual = Unreliable,
    NoActual = Unreliable,

    [Description("Недействительность")]
    Invalid = 0x0000_0002,
    Inv = Invalid,

    [Description("Несоответствие нормальному режиму")]
    Abnormal = 0x0000_0004,
    NormValueMismatch = Abnormal,
    RangeOutage = Abnormal,

    [Description("Заблокировано оператором")]
    ManuallyBlocked = 0x0000_0008,
    ManualBlock = ManuallyBlocked,
    ManualBlocked = ManuallyBlocked,
    Blocked = ManuallyBlocked,
    ManOff = ManuallyBlocked,

    [Description("Установлено вручную")]
    ManuallySet = 0x0000_0010,
    ManualSet = ManuallySet,
    Manual = ManuallySet,
    ManualUpdate = ManuallySet,
    InputHand = ManuallySet,

    [Description("Запрошено")]
    Requested = 0x0000_0020,
    Req = Requested,

    [Description("Взято с резерва")]
    ResChannel = 0x0000_0040,
    ResChan = ResChannel,
    Reserve = ResChannel,
    Reserved = ResChannel,

    [Description("Не квитировано")]
    Unacked = 0x0000_0080,
    UnAck = Unacked,
    NotConfirmed = Unacked,

    /// <summary>Analog: setpoint level 1 (ОС); status: extra flag 1.</summary>
    LevelA = 0x0000_0100,
    Level1 = LevelA,
    StatementActiveOS = LevelA,
    AlarmHighState = LevelA,
    Status_1 = LevelA,
    ExtraFlag1 = LevelA,
    CustomFlag1 = LevelA,

    /// <summary>Analog: setpoint level 2 (ПС2); status: extra flag 2.</summary>
    LevelB = 0x0000_0200,
    Level2 = LevelB,
    StatementActivePS2 = LevelB,
    WarningHighState = LevelB,
    Status_2 = LevelB,
    ExtraFlag2 = LevelB,

    /// <summary>Analog: setpoint level 3 (ПС1); status: extra flag 3.</summary>
    LevelC = 0x0000_0400,
    Level3 = LevelC,
    StatementActivePS1 = LevelC,
    WarningLowState = LevelC,
    Status_3 = LevelC,
    ExtraFlag3 = LevelC,

    /// <summary>Analog: setpoint level 4 (АС); status: extra flag 4.</summary>
    LevelD = 0x0000_0800,
    Level4 = LevelD,
    StatementActiveAS = LevelD,
    AlarmLowState = LevelD,
    Status_4 = LevelD,
    ExtraFlag4 = LevelD,

    /// <summary>Status: APS; analog: has teleregulation.</summary>
    StatusAps = 0x0000_1000,
    Automatik = StatusAps,
    ApsManual = StatusAps,
    AnalogSourceCommand = StatusAps,

    [Description("Есть источники ТУ")]
    TmCtrlPresent = 0x0000_2000,
    TuSourcesExist = TmCtrlPresent,
    SouceCommand = TmCtrlPresent,

    [Description("Уставка")]
    Alarm = 0x0000_4000,
    HasAlarm = Alarm,
    SigAlarm = Alarm,

    DspControl = 0x0000_8000,
    DispFrz = 0x0001_0000,
    ArchiveFrz = 0x0002_0000,
    LimitDev = 0x0004_0000,
    ParamEdited = 0x0008_0000,
    NotTransmitted = 0x0010_0000,
    Quest = 0x0020_0000,
    EntryAdded = 0x0040_0000,
    NaN = 0x0080_0000,
    Suppressed = 0x0100_0000,
    SubBad = 0x0200_0000,
    Local = 0x0400_0000,
    BlkBase = 0x0800_0000,
    BlkLocal = 0x1000_0000,
    Inverted = 0x2000_0000,
  }

  /// <summary>
  /// Second-bit flags of a status (S2): break, malfunction, intermediate position.
  /// </summary>
  [Flags]
  public enum TmS2Flags
  {
    None = 0,
    Break = 1 << 0,
    Malfunction = 1 << 1,
    Intermediate = 1 << 14,
  }

  [Flags]
  public enum TmEventImportances
  {
    None = 0x0,
    NoValue = None,

    [Description("Нормальное")]
    Imp0 = 0x1,
    Importance0 = Imp0,
    Normal = Imp0,
    NotImportant = Imp0,
    Minor = Imp0,
    CallAttention = Imp0,

    [Description("Среднее")]
    Imp1 = 0x2,
    Importance1 = Imp1,
    Average = Imp1,
    EAOffed = Imp1,

    [Description("Высокое")]
    Imp2 = 0x4,
    Importance2 = Imp2,
    Major = Imp2,
    CAOffed = Imp2,

    [Description("Критическое")]
    Imp3 = 0x8,
    Importance3 = Imp3,
    Critical = Imp3,
    Important = Imp3,
    PKOffed = Imp3,

    All = 0xF,
    Any = 0xFF,
  }

  /// <summary>
  /// Event types: the server's bits (as the web client's mirror) and the newer journal kinds
  /// above them.
  /// </summary>
  [Flags]
  public enum TmEventTypes
  {
    None = 0,
    [Description("Изменение состояния")]
    StatusChange = 1,
    [Description("Тревога")]
    Alarm = 2,
    Alarms = Alarm,
    [Description("Телеуправление")]
    Control = 4,
    [Description("Квитирование")]
    Acknowledge = 8,
    Ack = Acknowledge,
    [Description("Ручной ввод ТС")]
    ManualStatusSet = 16,
    [Description("Ручной ввод ТИ")]
    ManualAnalogSet = 32,
    [Description("Изменение флагов")]
    FlagsChange = 64,
    Res2 = 128,
    [Description("УСС")]
    Uss = 256,
    [Description("РЗА")]
    Prot = 512,
    [Description("Информация")]
    Information = 1024,
    [Description("Отклонение")]
    Deviation = 2048,
    [Description("Предупреждение")]
    Warning = 4096,
    ExtLink = 8192,
    ExtFileLink = 16384,
    Extended = 32768,
    [Description("Авария")]
    Emergency = 0x1_0000,
    [Description("Неисправность")]
    Fault = 0x2_0000,
    [Description("Прочие события")]
    TmEvents = 0x4_0000,
    [Description("Действия пользователей")]
    UserActions = 0x8_0000,
    Any = 0xF_FFFF,
    All = Any,
    TextMessages = ExtLink | Extended,
  }

  /// <summary>
  /// Which path a data call prefers. Older names of the API paths are aliases.
  /// </summary>
  public enum PreferApi
  {
    Auto = 0,
    Automatically = Auto,
    Any = Auto,
    None = Auto,
    LocalFirst = Auto,
    No = 1,
    Yes = 2,
    Oik51 = Yes,
    Soap = Yes,
    Tagval = Yes,
    RealtimeDataApi = Yes,
    Get = Yes,
  }

  public enum TmTelecontrolResult
  {
    [Description("Команда выдана")]
    Ok = 0,
    Success = Ok,
    ControlSuccess = Ok,
    [Description("Команда не выдана")]
    Failure = 1,
    [Description("Требуется пароль")]
    PasswordRequired = 2,
    IsPasswordRequired = PasswordRequired,
    [Description("Неверный пароль")]
    WrongPassword = 3,
  }

  public enum TmTagFilterTimeOption
  {
    IsLaterThan = 1,
    Later = IsLaterThan,
    After = IsLaterThan,
    IsEarlierThan = 2,
    Earlier = IsEarlierThan,
    Before = IsEarlierThan,
  }

  public enum TmTeleregulation
  {
    None,
    Step,
    Code,
    Value
  }

  public enum TmAlarmType
  {
    Analog = (byte)'T',
    Value = (byte)'V',
    Expression = (byte)'X',
    Zonal = (byte)'Z',
  }
}
