namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Which journal a filter reads: TM events, user actions or both. Names of older versions are
  /// aliases.
  /// </summary>
  public enum TmEventSource
  {
    Union = 0,
    All = Union,
    Both = Union,
    Tm = Union,
    TmEvents = 1,
    EventsArchive = TmEvents,
    Channel = TmEvents,
    Log = TmEvents,
    Tc = TmEvents,
    UserActions = 2,
    Rtu = UserActions,
    Action = UserActions,
    Placard = UserActions,
  }

  public enum TmPasswordNeedsChangeResult
  {
    No = 0,
    Yes = 1,
    NeedsChange = Yes,
    NeedsChangeByAdmin = 2,
    Failed = -1,
    Error = -2,
  }

  /// <summary>State of a PIN or biometric check of a login certificate; above Disabled means in use.</summary>
  public enum TmPasswordState
  {
    Disabled = 0,
    Enabled = 1,
    Required = 2,
  }

  public enum TmControlCommand
  {
    Off = 0,
    On = 1,
  }

  public enum TmRegulateCommand
  {
    StepDown = 0,
    StepUp = 1,
    Code = 2,
    Value = 3,
  }

  /// <summary>The older name of the data path preference; ToPreferApi gives the PreferApi it means.</summary>
  public enum DataApiPreference
  {
    Default = 0,
    FirstAvailable = Default,
    Realtime = 1,
    OikDataApi = 2,
    OikDataServer = 3,
  }

  public static class DataApiPreferenceExtensions
  {
    /// <summary>Default and FirstAvailable choose automatically; the realtime and data API paths are the API; the data server is not.</summary>
    public static PreferApi ToPreferApi(this DataApiPreference preference) => preference switch
    {
      DataApiPreference.Realtime or DataApiPreference.OikDataApi => PreferApi.Yes,
      DataApiPreference.OikDataServer => PreferApi.No,
      _ => PreferApi.Auto,
    };
  }
}
