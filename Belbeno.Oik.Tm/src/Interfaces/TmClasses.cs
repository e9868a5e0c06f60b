using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>A class of statuses with its captions and event rules.</summary>
  public class TmClassStatus
  {
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string CaptionOff { get; set; } = TmStatus.DefaultCaptionOff;
    public string CaptionOn { get; set; } = TmStatus.DefaultCaptionOn;
    public string CaptionBreak { get; set; } = TmStatus.DefaultCaptionBreak;
    public string CaptionMalfunction { get; set; } = TmStatus.DefaultCaptionMalfunction;
    public string CaptionCommandOn { get; set; } = "Включить";
    public string CaptionCommandOff { get; set; } = "Отключить";
    public string[] CustomFlagNames { get; set; } = new string[4];
    public bool IsGlobalAckAllowed { get; set; } = true;
  }

  public class TmClassAnalog
  {
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
  }

  /// <summary>One condition of a telecontrol/teleregulation script and whether it holds now.</summary>
  public class TmControlScriptCondition
  {
    public string Text { get; set; } = string.Empty;
    public bool IsConditionMet { get; set; }
    public TmTag TmTag { get; set; }

    public TmControlScriptCondition()
    {
    }

    public TmControlScriptCondition(string text, bool isConditionMet, TmTag tmTag = null)
    {
      Text = text;
      IsConditionMet = isConditionMet;
      TmTag = tmTag;
    }
  }

  /// <summary>Average of an analog over one step of the impulse archive, with its extremes.</summary>
  public class TmAnalogImpulseArchiveAverage : ITmAnalogRetro
  {
    public float Value => AvgValue;
    public float AvgValue { get; set; }
    public float MinValue { get; set; }
    public float MaxValue { get; set; }
    public DateTime Time { get; set; }
    public TmFlags Flags { get; set; }
    public bool IsUnreliable => (Flags & TmFlags.Unreliable) != 0;
  }

  /// <summary>One instant value of the impulse archive.</summary>
  public class TmAnalogImpulseArchiveInstant : ITmAnalogRetro
  {
    public float Value { get; set; }
    public DateTime Time { get; set; }
    public TmFlags Flags { get; set; }
    public bool IsUnreliable => (Flags & TmFlags.Unreliable) != 0;
  }

  /// <summary>A retro (history) store of the server.</summary>
  public class TmRetroInfo
  {
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public TmType Type { get; set; }
    public string Description { get; set; } = string.Empty;
    /// <summary>Step of the store in seconds.</summary>
    public uint Period { get; set; }
    public int Capacity { get; set; }
  }
}
