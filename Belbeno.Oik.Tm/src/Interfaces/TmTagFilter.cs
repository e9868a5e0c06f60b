using System;
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Lookup filter of TM points: flags, classes and the time of the last change or update.
  /// The Add* calls chain; an unset criterion does not restrict.
  /// </summary>
  public abstract class TmTagFilter
  {
    public TmFlags Flags { get; set; }
    public List<int> ClassIdList { get; set; } = new List<int>();
    public TmTagFilterTimeOption? ChangeTimeOption { get; set; }
    public int ChangeTimeMinutes { get; set; }
    public TmTagFilterTimeOption? UpdateTimeOption { get; set; }
    public int UpdateTimeMinutes { get; set; }

    public virtual bool IsEmpty =>
      Flags == TmFlags.None && (ClassIdList == null || ClassIdList.Count == 0) &&
      ChangeTimeOption == null && UpdateTimeOption == null;

    public static bool IsNullOrEmpty(TmTagFilter filter) => filter == null || filter.IsEmpty;

    public TmTagFilter AddFlags(IEnumerable<TmFlags> flags)
    {
      foreach (var flag in flags ?? Enumerable.Empty<TmFlags>())
      {
        Flags |= flag;
      }
      return this;
    }

    public TmTagFilter AddClassIdList(IEnumerable<int> classIds)
    {
      if (classIds != null)
      {
        ClassIdList.AddRange(classIds);
      }
      return this;
    }

    public TmTagFilter AddChangeTime(TmTagFilterTimeOption? optionType, int minutes)
    {
      ChangeTimeOption = optionType;
      ChangeTimeMinutes = minutes;
      return this;
    }

    public TmTagFilter AddUpdateTime(TmTagFilterTimeOption? optionType, int minutes)
    {
      UpdateTimeOption = optionType;
      UpdateTimeMinutes = minutes;
      return this;
    }

    /// <summary>
    /// A point passes when it carries every chosen flag (any of them when several), its class is
    /// chosen (-1 stands for "no class") and its change/update time is later or earlier than
    /// now minus the minutes.
    /// </summary>
    public bool IsConform(TmTag tag, DateTime? updateTime, DateTime now)
    {
      if (tag == null) return false;
      if (Flags != TmFlags.None && (tag.Flags & Flags) == 0) return false;
      if (ClassIdList is { Count: > 0 } && !ClassIdList.Contains(tag.ClassId is null or 0 ? -1 : tag.ClassId.Value)) return false;
      if (!IsConformTime(ChangeTimeOption, ChangeTimeMinutes, tag.ChangeTime, now)) return false;
      if (!IsConformTime(UpdateTimeOption, UpdateTimeMinutes, updateTime, now)) return false;
      return true;
    }

    private static bool IsConformTime(TmTagFilterTimeOption? option, int minutes, DateTime? time, DateTime now)
    {
      if (option == null) return true;
      if (time == null) return false;
      var edge = now.AddMinutes(-minutes);
      return option == TmTagFilterTimeOption.IsLaterThan ? time.Value > edge : time.Value < edge;
    }
  }

  public class TmStatusFilter : TmTagFilter
  {
    private int? _s2Status;

    public static TmStatusFilter Create() => new TmStatusFilter();

    public override bool IsEmpty => base.IsEmpty && _s2Status == null;

    /// <summary>
    /// The status's two-bit state to look for, coded as the lookups list it: 1 off, 2 on, 0 break,
    /// 3 malfunction; null takes any.
    /// </summary>
    public TmStatusFilter AddS2Status(int? s2Status)
    {
      _s2Status = s2Status;
      return this;
    }

    public int? GetS2Status() => _s2Status;

    public bool IsConform(TmStatus status, DateTime? updateTime, DateTime now)
    {
      if (!base.IsConform(status, updateTime, now)) return false;
      return _s2Status == null || (status.IsBreak ? 0 : status.IsMalfunction ? 3 : status.IsOn ? 2 : 1) == _s2Status.Value;
    }
  }

  public class TmAnalogFilter : TmTagFilter
  {
    public static TmAnalogFilter Create() => new TmAnalogFilter();
  }
}
