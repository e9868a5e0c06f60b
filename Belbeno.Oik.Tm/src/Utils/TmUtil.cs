using System.IO;
using System.Text;

namespace Belbeno.Oik.Tm.Utils
{
  public static class TmUtil
  {
    /// <summary>
    /// Text of a file taken from the TM server: UTF-8 when it is valid UTF-8 (with or without a
    /// BOM), else Windows-1251, the server's code page.
    /// </summary>
    public static string ReadFile(string path)
    {
      var bytes = File.ReadAllBytes(path);
      try
      {
        return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
      }
      catch (DecoderFallbackException)
      {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding(1251).GetString(bytes);
      }
    }
  }
}
