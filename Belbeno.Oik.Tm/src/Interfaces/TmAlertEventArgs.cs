using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>What happened to an alert.</summary>
  public enum TmAlertEventReason
  {
    Change = 0,
    Raise = 1,
    Ack = 2,
    Remove = 3,
  }

  /// <summary>An alert change the server reports: why, and the importance of the alert.</summary>
  public class TmAlertEventArgs : EventArgs
  {
    public TmAlertEventReason Reason { get; }
    public TmEventImportances Importance { get; }

    public TmAlertEventArgs(TmAlertEventReason reason, TmEventImportances importance)
    {
      Reason = reason;
      Importance = importance;
    }
  }
}
