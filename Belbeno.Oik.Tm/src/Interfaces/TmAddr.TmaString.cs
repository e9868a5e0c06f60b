namespace Belbeno.Oik.Tm.Interfaces
{
  public partial class TmAddr
  {
    /// <summary>The TMA number as text: the value the reports take as an address parameter (020).</summary>
    public string ToTmaStr() => ToTma().ToString();
  }
}
