namespace Belbeno.Oik.Tm.Utils
{
  /// <summary>Normal position of a status as the server reports it: none, off or on.</summary>
  public enum TmNormalStatus
  {
    None = -1,
    Off = 0,
    On = 1,
  }
}
