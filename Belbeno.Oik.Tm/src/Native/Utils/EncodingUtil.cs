using System.Text;

namespace Belbeno.Oik.Tm.Utils;

/// <summary>
/// Text encodings of the TM server (Windows-1251) and byte-order marks.
/// </summary>
public static class EncodingUtil
{
    static EncodingUtil()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public static Encoding Win1251 => Encoding.GetEncoding(1251);

    /// <summary>
    /// Windows-1251 text up to its first zero byte.
    /// </summary>
    public static string Win1251BytesToUtf8(byte[] bytes)
    {
        var end = Array.IndexOf(bytes, (byte)0);
        return Win1251.GetString(bytes, 0, end >= 0 ? end : bytes.Length);
    }

    /// <summary>
    /// The bytes without a leading UTF-8 byte-order mark.
    /// </summary>
    public static byte[] StripBom(byte[] content)
    {
        if (content is [0xEF, 0xBB, 0xBF, ..])
            return content[3..];
        return content;
    }
}
