namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Why a telecontrol may not be issued; Ok when it may. Names of older versions are aliases of
  /// the three reasons: not defined, no rights, position unknown.
  /// </summary>
  public enum TmTelecontrolValidationResult
  {
    Ok = 0,
    IsNotDefined = 1,
    StatusHasNoTelecontrol = IsNotDefined,
    NoTelecontrol = IsNotDefined,
    NotFound = IsNotDefined,
    MsNoSuchStatus = IsNotDefined,
    MissingTitInformation = IsNotDefined,
    HasNoAccess = 2,
    Forbidden = HasNoAccess,
    AccessDenied = HasNoAccess,
    NoPermissions = HasNoAccess,
    Unauthorized = HasNoAccess,
    MsRightError = HasNoAccess,
    ReliabilityIsBad = 3,
    StatusIsUnreliable = ReliabilityIsBad,
    QualityError = ReliabilityIsBad,
    PositionIsUnknown = ReliabilityIsBad,
    UndefinedPosition = ReliabilityIsBad,
    Off = ReliabilityIsBad,
  }

  /// <summary>Why a teleregulation may not be issued; Ok when it may.</summary>
  public enum TmTeleregulateValidationResult
  {
    Ok = 0,
    AnalogHasNoTeleregulation = 1,
    NoTeleregulate = AnalogHasNoTeleregulation,
    DataNotFound = AnalogHasNoTeleregulation,
    Forbidden = 2,
    NoPermissions = Forbidden,
    MsRightError = Forbidden,
    AnalogIsUnreliable = 3,
    UndefinedValue = AnalogIsUnreliable,
    ObjectIsNotClose = AnalogIsUnreliable,
  }
}
