namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A setpoint (уставка) of an analog.
  /// </summary>
  public class TmAlarm
  {
    public TmAlarmType Type { get; set; }
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Importance { get; set; }
    public bool IsInUse { get; set; }
    public bool IsActive { get; set; }
    public string ThresholdName { get; set; } = string.Empty;
    public string StateName { get; set; } = string.Empty;
    public TmAnalog TmAnalog { get; set; }

    /// <summary>Value and zonal setpoints can be edited; others cannot.</summary>
    public virtual bool IsEditable => false;
  }

  /// <summary>A setpoint comparing the value with a threshold.</summary>
  public class TmAlarmValue : TmAlarm
  {
    public float CompareValue { get; set; }

    public override bool IsEditable => true;
  }

  /// <summary>A setpoint given by the analog's zones (its tech parameters).</summary>
  public class TmAlarmZonal : TmAlarm
  {
    public override bool IsEditable => true;
  }
}
