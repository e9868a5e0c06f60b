/*
 * Lets a possibly null string call IsNullOrEmpty with member syntax.
 */
namespace Belbeno.Oik.Tm.Utils
{
  public static class StringExtensions
  {
    /// <summary>string.IsNullOrEmpty as an extension.</summary>
    public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
  }
}
