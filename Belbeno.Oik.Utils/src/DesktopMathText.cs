using System.Globalization;
using System.IO;

namespace Belbeno.Oik.Utils;

/// <summary>Angles in degrees for drawing (schemes, maps), in float as the canvases take them.</summary>
public static class MathUtil
{
    public static float DegreeToRad(double degrees) => (float)(degrees * Math.PI / 180.0);

    public static float RadToDegree(double radians) => (float)(radians * 180.0 / Math.PI);

    public static float Sin(double degrees) => (float)Math.Sin(degrees * Math.PI / 180.0);

    public static float Cos(double degrees) => (float)Math.Cos(degrees * Math.PI / 180.0);

    /// <summary>The angle brought into [0, 360).</summary>
    public static float NormalizeDegree(double degrees) => (float)(((degrees % 360.0) + 360.0) % 360.0);

    /// <summary>The sweep from the start angle to the end angle going the positive way, in [0, 360).</summary>
    public static float GetSweepAngleDegrees(double startDegrees, double endDegrees) => NormalizeDegree(endDegrees - startDegrees);
}

public static class EncodingUtil
{
    private static readonly byte[] Utf8Bom = { 0xEF, 0xBB, 0xBF };

    /// <summary>The bytes without a leading UTF-8 byte order mark.</summary>
    public static byte[] StripBom(byte[] content)
    {
        if (content == null || content.Length < 3 || !content.AsSpan(0, 3).SequenceEqual(Utf8Bom)) return content;
        return content[3..];
    }
}


public static class ObjectExtensions
{
    /// <summary>Runs the action with the value (for a value reached through ?.).</summary>
    public static void Let<T>(this T value, Action<T> action) => action(value);
}
