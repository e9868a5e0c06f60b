using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>A changed status value as the server reports it for a named set.</summary>
  public record TmStatusRecord(int Tma, int Status, TmFlags Flags, TmS2Flags S2Flags, DateTime? ChangeTime);

  public record TmAnalogRecord(int Tma, float Value, TmFlags Flags, DateTime? ChangeTime);

  public record TmAccumRecord(int Tma, float Value, float Load, TmFlags Flags, DateTime? ChangeTime);
}
