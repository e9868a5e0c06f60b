using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// An alert: an abnormal state of a TM point that stays until it is off and acknowledged.
  /// </summary>
  public class TmAlert
  {
    public byte[] Id { get; set; } = Array.Empty<byte>();
    public int Importance { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime? OnTime { get; set; }
    public DateTime? OffTime { get; set; }
    public string CurrentValueString { get; set; } = string.Empty;
    public DateTime? CurrentValueTime { get; set; }
    public bool IsActive { get; set; }
    public bool IsUnacked { get; set; }
    public DateTime? AckTime { get; set; }
    public string AckUser { get; set; }
    public TmAddr TmAddr { get; set; }
    public int TmClassId { get; set; }
    public TmAnalogTechParameters AnalogTechParameters { get; set; }
    public IList<ITmAnalogRetro> MicroSeries { get; set; }

    /// <summary>An alert may be dropped only once it is both off and acknowledged.</summary>
    public bool CanRemove => !IsActive && !IsUnacked;

    public bool HasTmStatus => TmAddr?.Type == TmType.Status;
    public bool HasTmAnalog => TmAddr?.Type == TmType.Analog;

    public string ImportanceName => TmEvent.ImportanceToName(Importance);

    /// <summary>
    /// An alert from its oik_alerts row; a row read without the active/unack columns comes from
    /// a query of active unacknowledged alerts.
    /// </summary>
    public static TmAlert CreateFromDto(TmAlertDto dto)
    {
      return new TmAlert
      {
        Id = dto.alert_id ?? Array.Empty<byte>(),
        Importance = dto.importance,
        OnTime = dto.on_time,
        OffTime = dto.off_time,
        Type = dto.type_name ?? string.Empty,
        Name = dto.name ?? string.Empty,
        TmAddr = dto.tma != 0 ? TmAddr.CreateFromTma(((TmNativeDefs.TmDataTypes)dto.tm_type).ToTmType(), dto.tma) : null,
        TmClassId = dto.class_id ?? 0,
        CurrentValueString = dto.value_text ?? string.Empty,
        CurrentValueTime = dto.cur_time,
        IsActive = dto.active ?? true,
        IsUnacked = dto.unack ?? true,
      };
    }
  }
}
