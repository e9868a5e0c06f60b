using System.Globalization;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// The CIM scheme's helpers: colours, points, rectangles about a centre, rotation of sizes and
/// coordinates, draw-out contact parts, and the readers of the CIM scheme file's sizes, locations,
/// points and label positions. After the desktop scheme model's helpers.
/// </summary>
public static class Util
{
    public readonly struct Xy
    {
        public float X { get; }
        public float Y { get; }

        public Xy(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public enum DrawoutContactDirection
    {
        Up,
        Down
    }

    [Flags]
    public enum DrawoutContactParts
    {
        FirstHalf = 0x01,
        LastHalf = 0x02,
        SpecialLastHalf = 0x04,
        ReversedLastHalf = 0x08,
        Default = FirstHalf | LastHalf
    }

    /// <summary>
    /// On a parse failure the default colour is returned.
    /// </summary>
    public static SKColor GetSkColor(string rgbString)
    {
        SKColor.TryParse(rgbString, out var color);
        return color;
    }

    /// <summary>
    /// Flips the red, green and blue bits and keeps alpha.
    /// </summary>
    public static SKColor GetInvertedSkColor(SKColor color) => new((uint)color ^ 0x00ffffff);

    public static (float width, float height) GetUpdatedSizesAfterRotation(float width, float height, float angle)
    {
        var s = MathUtil.Sin(angle);
        var c = MathUtil.Cos(angle);
        return (Math.Abs(width * c) + Math.Abs(height * s), Math.Abs(width * s) + Math.Abs(height * c));
    }

    public static (float x, float y) GetUpdatedCoordsAfterRotation(float x, float y, float angle)
    {
        var s = MathUtil.Sin(angle);
        var c = MathUtil.Cos(angle);
        return (x * c - y * s, x * s + y * c);
    }

    public static SKRect SquareInCenter(float radius) => new(-radius, -radius, radius, radius);

    public static SKRect Square(float x, float y, float radius) => new(x - radius, y - radius, x + radius, y + radius);

    public static SKRect Rect(float x1, float y1, float x2, float y2) => new(x1, y1, x2, y2);

    public static SKRect RectInCenter(float widthRadius, float heightRadius) =>
        new(-widthRadius, -heightRadius, widthRadius, heightRadius);

    public static SKRect CopyRect(SKRect rect) => new(rect.Left, rect.Top, rect.Right, rect.Bottom);

    /// <summary>
    /// Points to pixels at 96 pixels per inch, so 12 pt gives 16 px.
    /// </summary>
    public static float FontPtToPx(float pt) => pt * 4 / 3f;

    /// <summary>
    /// The last two ';'-separated fields, so "A4;800;600" gives 800 by 600.
    /// </summary>
    public static bool TryParseSheetSize(string size, out int x, out int y)
    {
        x = y = 0;
        if (string.IsNullOrEmpty(size))
            return false;
        var list = size.Split(';');
        return list.Length >= 2 && int.TryParse(list[^2], out x) && int.TryParse(list[^1], out y);
    }

    /// <summary>
    /// "x y", exactly one space between.
    /// </summary>
    public static bool TryParseLocation(string location, out float x, out float y)
    {
        x = y = 0;
        if (string.IsNullOrEmpty(location))
            return false;
        var list = location.Split(' ');
        return list.Length == 2 && TryParseFloat(list[0], out x) && TryParseFloat(list[1], out y);
    }

    public static bool TryParseComplexLocation(string location, out float x1, out float y1, out float x2, out float y2)
    {
        x1 = y1 = x2 = y2 = 0;
        if (string.IsNullOrEmpty(location))
            return false;
        var list = location.Split(' ');
        return list.Length == 4 && TryParseFloat(list[0], out x1) && TryParseFloat(list[1], out y1) &&
               TryParseFloat(list[2], out x2) && TryParseFloat(list[3], out y2);
    }

    /// <summary>
    /// "position;textPosition" (no offset) or "position;textPosition;offsetX;offsetY"; an empty
    /// string gives the default: top right, text top left, 4 px to the right.
    /// </summary>
    public static bool TryParseLabelPosition(string positionString, out LabelPosition position,
        out LabelPosition textPosition, out float offsetX, out float offsetY)
    {
        position = LabelPosition.TopRight;
        textPosition = LabelPosition.TopLeft;
        offsetX = 4f;
        offsetY = 0f;
        if (string.IsNullOrEmpty(positionString))
            return true;

        var list = positionString.Split(';');
        if (list.Length is not (2 or 4) || !byte.TryParse(list[0], out var pos) || !byte.TryParse(list[1], out var txtPos))
            return false;

        if (list.Length == 2)
        {
            offsetX = 0f;
            offsetY = 0f;
        }
        else if (!TryParseFloat(list[2], out offsetX) || !TryParseFloat(list[3], out offsetY))
        {
            return false;
        }

        position = (LabelPosition)pos;
        textPosition = (LabelPosition)txtPos;
        return true;
    }

    /// <summary>
    /// "x y;x y;...": at least two points unless a single one is allowed.
    /// </summary>
    public static bool TryParsePoints(string points, bool isSinglePointAllowed, out List<Xy> result)
    {
        result = new List<Xy>();
        if (string.IsNullOrEmpty(points))
            return false;

        var xys = points.Split(';');
        if (xys.Length < 2 && !isSinglePointAllowed)
            return false;

        foreach (var xy in xys)
        {
            if (!TryParseLocation(xy, out var x, out var y))
                return false;
            result.Add(new Xy(x, y));
        }

        return true;
    }

    private static bool TryParseFloat(string s, out float value) =>
        float.TryParse(s?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
