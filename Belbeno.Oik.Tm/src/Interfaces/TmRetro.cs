/*
 * Defines history points of analogs and statuses as immutable value, flags and time, with
 * unreliability read from the Unreliable flag bit. Analog points share ITmAnalogRetro with the
 * impulse-archive types, so callers can treat them alike.
 */
using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>One point of an analog's history.</summary>
  public interface ITmAnalogRetro
  {
    float Value { get; }
    DateTime Time { get; }
    bool IsUnreliable { get; }
  }

  public class TmAnalogRetro : ITmAnalogRetro
  {
    public float Value { get; }
    public TmFlags Flags { get; }
    public DateTime Time { get; }

    public TmAnalogRetro(float value, TmFlags flags, DateTime time)
    {
      Value = value;
      Flags = flags;
      Time = time;
    }

    /// <summary>
    /// Only the Unreliable bit counts; Invalid or any other flag leaves this false.
    /// </summary>
    public bool IsUnreliable => (Flags & TmFlags.Unreliable) != 0;
  }

  /// <summary>One point of a status's history.</summary>
  public class TmStatusRetro
  {
    public int Status { get; }
    public TmFlags Flags { get; }
    public DateTime Time { get; }

    public TmStatusRetro(int status, TmFlags flags, DateTime time)
    {
      Status = status;
      Flags = flags;
      Time = time;
    }

    public bool IsUnreliable => (Flags & TmFlags.Unreliable) != 0;
  }
}
