/*
 * Parses the string forms used in CIM scheme data into geometry and layout values: SVG path data
 * into SkiaSharp paths, semicolon- and space-separated numbers into sizes, locations and point
 * lists, and a compact label placement code. The Try methods reset their outputs before parsing
 * and report failure through the return value instead of throwing. TryParsePoints reuses
 * TryParseLocation for each point.
 */
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using Belbeno.Oik.Utils;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    public static class CimUtil
    {
        public static SKPath ParseSvgPath(string pathData)
        {
            // Null or empty data means no geometry and yields null, while non-empty data that
            // SkiaSharp cannot parse throws CimSchemeParserException.
            if (string.IsNullOrEmpty(pathData))
                return null;
            return SKPath.ParseSvgPathData(pathData)
                ?? throw new CimSchemeParserException("Некорректная геометрия");
        }

        public static bool TryParseSheetSize(string size, out int x, out int y)
        {
            x = y = 0;
            if (string.IsNullOrEmpty(size))
                return false;
            // Only the last two fields are read, so any leading fields are ignored: "x;100;200"
            // gives x = 100 and y = 200, while a single field returns false.
            var list = size.Split(new[] { ';' });
            if (list.Length < 2)
                return false;
            if (!int.TryParse(list[list.Length - 2], out x) || !int.TryParse(list[list.Length - 1], out y))
                return false;
            return true;
        }

        public static bool TryParseLocation(string location, out float x, out float y)
        {
            x = y = 0;
            if (string.IsNullOrEmpty(location))
                return false;
            // Exactly one space must separate the two numbers: "1.5 2" parses, but "1.5  2" splits
            // into three parts and fails.
            var list = location.Split(new[] { ' ' });
            if (list.Length != 2)
                return false;
            if (!StringUtil.TryParseFloat(list[0], ref x) || !StringUtil.TryParseFloat(list[1], ref y))
                return false;
            return true;
        }

        public static bool TryParseComplexLocation(string location, out float x1, out float y1, out float x2, out float y2)
        {
            x1 = y1 = x2 = y2 = 0;
            if (string.IsNullOrEmpty(location))
                return false;
            var list = location.Split(new[] { ' ' });
            if (list.Length != 4)
                return false;
            if (!StringUtil.TryParseFloat(list[0], ref x1) || !StringUtil.TryParseFloat(list[1], ref y1)
                    || !StringUtil.TryParseFloat(list[2], ref x2) || !StringUtil.TryParseFloat(list[3], ref y2))
                return false;
            return true;
        }

        /// <summary>"LocationPosition;TextPosition" or "LocationPosition;TextPosition;OffsetX;OffsetY"</summary>
        public static bool TryParseLabelPosition(string positionString, out LabelPosition position, out LabelPosition textPosition, out float offsetX, out float offsetY)
        {
            // These defaults are kept when the string is empty: marker top-right, text top-left,
            // an X offset of 4 and a Y offset of 0.
            position = LabelPosition.TopRight;
            textPosition = LabelPosition.TopLeft;
            offsetX = 4f;
            offsetY = 0f;

            // preset default
            if (string.IsNullOrEmpty(positionString))
                return true;

            var list = positionString.Split(new[] { ';' });
            // The two-part form replaces the defaults entirely, including zeroing the offsets, so
            // "1;2" yields offsets 0,0 rather than 4,0. Each byte is cast to LabelPosition
            // directly.
            if (list.Length == 2)
            {
                if (byte.TryParse(list[0], out byte pos) && byte.TryParse(list[1], out byte txtPos))
                {
                    position = (LabelPosition)pos;
                    textPosition = (LabelPosition)txtPos;
                    offsetX = 0f; // zero offset
                    offsetY = 0f; // zero offset
                    return true;
                }
                return false;
            }
            else if (list.Length == 4)
            {
                if (byte.TryParse(list[0], out byte pos) && byte.TryParse(list[1], out byte txtPos)
                        && StringUtil.TryParseFloat(list[2], ref offsetX) && StringUtil.TryParseFloat(list[3], ref offsetY))
                {
                    position = (LabelPosition)pos;
                    textPosition = (LabelPosition)txtPos;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>"x1 y1;x2 y2;..."</summary>
        public static bool TryParsePoints(string points, bool isSinglePointAllowed, out List<Xy> result)
        {
            result = new List<Xy>();
            if (string.IsNullOrEmpty(points))
                return false;

            // A single point is rejected unless isSinglePointAllowed is set. On a bad entry the
            // method returns false with result holding the points parsed before it, so "1 2;x 3"
            // leaves one point.
            var XYs = points.Split(';');
            if (XYs.Length < 2 && !isSinglePointAllowed)
                return false;

            foreach (var xy in XYs)
            {
                if (!TryParseLocation(xy, out var x, out var y))
                    return false;
                result.Add(new Xy(x, y));
            }

            return true;
        }
    }
}
