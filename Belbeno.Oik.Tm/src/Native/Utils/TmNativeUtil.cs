using System.Runtime.InteropServices;
using System.Text;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tm.Native.Utils;

/// <summary>
/// Helpers over the native library's buffers.
/// </summary>
public static class TmNativeUtil
{
    /// <summary>
    /// A span over native memory, valid while the memory is.
    /// </summary>
    public static unsafe Span<byte> IntPtrToByteSpan(IntPtr buf, int size)
        => buf == IntPtr.Zero || size <= 0 ? Span<byte>.Empty : new Span<byte>((void*)buf, size);

    /// <summary>
    /// Text of a buffer up to its first zero byte: UTF-8 when the bytes are valid UTF-8, else the
    /// given encoding, Windows-1251 by default.
    /// </summary>
    public static string BytesToString(byte[] bytes, Encoding encoding = null)
        => BytesToString((ReadOnlySpan<byte>)bytes, encoding);

    public static string BytesToString(ReadOnlySpan<byte> bytes, Encoding encoding = null)
    {
        var end = bytes.IndexOf((byte)0);
        if (end >= 0) bytes = bytes[..end];
        try
        {
            return new UTF8Encoding(false, true).GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            return (encoding ?? EncodingUtil.Win1251).GetString(bytes);
        }
    }
}
