using System.IO;
using System.IO.Compression;
using System.Text;

namespace Belbeno.Oik.Tm.Utils
{
    /// <summary>
    /// Сжатие полезной нагрузки сообщений. Сжатая нагрузка - поток GZip (начинается с 0x1F 0x8B),
    /// несжатая - текст UTF-8.
    /// </summary>
    public static class CompressUtil
    {
        /// <summary>
        /// Сжимает текст, если сжатый вид короче; иначе возвращает текст в UTF-8 как есть.
        /// </summary>
        public static byte[] CompressWhenEfficient(this string text)
        {
            var raw = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
            {
                gzip.Write(raw, 0, raw.Length);
            }
            return output.Length < raw.Length ? output.ToArray() : raw;
        }

        /// <summary>
        /// Возвращает текст нагрузки, распаковав её, если она сжата.
        /// </summary>
        public static string GetRawOrDecompressedString(this byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                return string.Empty;
            }
            if (payload.Length < 2 || payload[0] != 0x1F || payload[1] != 0x8B)
            {
                return Encoding.UTF8.GetString(payload);
            }
            using var input = new GZipStream(new MemoryStream(payload), CompressionMode.Decompress);
            using var reader = new StreamReader(input, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
