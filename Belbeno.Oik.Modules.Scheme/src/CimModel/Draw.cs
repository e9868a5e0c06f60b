/*
 * Shared Skia drawing helpers for scheme elements: default font settings, size constants, and
 * SKCanvas extension methods that draw rectangles, arrowheads, drawout contacts, discharger gaps,
 * earth symbols and arcs. Each shape helper builds its geometry from the arguments, draws it with
 * the caller's paint and disposes any temporary SKPath. Style, color and width therefore come
 * entirely from the caller. Coordinates follow Skia's convention, with y growing downward.
 */
using System;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    public static partial class Draw
    {
        public const string DefaultFontFamily = "Arial";
        /// <summary>
        /// In points; the sibling definitions convert it to pixels for DefaultFontSizePx.
        /// </summary>
        public const float DefaultFontSize = 14;
        /// <summary>
        /// Bus bar stroke width in units; CimBusBar uses it only when the scaled width exceeds one
        /// pixel.
        /// </summary>
        public const int BusBarWeight = 5;

        public const float EarthConnectorSize = 12;
        public const float EarthHeight = 8;
        public const float EarthBasicWidth = 16;

        public const float DrawoutContactSize = 5;
        public const float DrawoutContactPadding = 8;
        public const float DrawoutTrolleyHeight = 64;

        /// <summary>
        /// The family is always DefaultFontFamily; non-bold text uses the Medium weight rather than
        /// Normal.
        /// </summary>
        public static SKTypeface GetTypeface(bool isBold = false, bool isItalic = false)
            => SKTypeface.FromFamilyName(
                DefaultFontFamily,
                isBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Medium,
                SKFontStyleWidth.Normal,
                isItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright
            );

        #region Shapes

        /// <summary>
        /// The rectangle helpers take their geometry from Util and only add the draw call.
        /// </summary>
        public static void DrawRectInCenter(this SKCanvas canvas, float widthRadius, float heightRadius, SKPaint paint)
            => canvas.DrawRect(Util.RectInCenter(widthRadius, heightRadius), paint);

        public static void DrawSquareInCenter(this SKCanvas canvas, float radius, SKPaint paint)
            => canvas.DrawRect(Util.SquareInCenter(radius), paint);

        public static void DrawSquare(this SKCanvas canvas, float x, float y, float radius, SKPaint paint)
            => canvas.DrawRect(Util.Square(x, y, radius), paint);

        public static void DrawRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
            => canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);

        /// <summary>
        /// Draws only the arrowhead at (x2, y2); (x1, y1) just sets the direction, so the shaft
        /// must be drawn separately. Each barb lies pointerSize back from the tip, turned 30° to
        /// either side of the direction. From (0, 0) to (10, 0) with size 4, the barbs are (6.54,
        /// -2) and (6.54, 2). Equal endpoints give Atan2(0, 0) = 0, so the head points along +x.
        /// </summary>
        public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            var arrowAngle = MathUtil.DegreeToRad(30);
            var arrowAtan = (float)Math.Atan2(y2 - y1, x2 - x1);
            using (var path = new SKPath())
            {
                if (isClosed)
                {
                    // The closed form traces tip, barb, barb and back to the tip, so a fill paint
                    // gives a solid triangle; the open form is a chevron through the tip.
                    path.MoveTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(arrowAtan + arrowAngle), y2 - pointerSize * (float)Math.Sin(arrowAtan + arrowAngle));
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(arrowAtan - arrowAngle), y2 - pointerSize * (float)Math.Sin(arrowAtan - arrowAngle));
                    path.LineTo(x2, y2);
                }
                else
                {
                    path.MoveTo(x2 - pointerSize * (float)Math.Cos(arrowAtan + arrowAngle), y2 - pointerSize * (float)Math.Sin(arrowAtan + arrowAngle));
                    path.LineTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)Math.Cos(arrowAtan - arrowAngle), y2 - pointerSize * (float)Math.Sin(arrowAtan - arrowAngle));
                }
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Mirror of DrawArrow with the head at (x1, y1), pointing back at the start. The barbs add
        /// the offsets, so from (0, 0) to (10, 0) with size 4 they sit at (3.46, -2) and (3.46, 2).
        /// </summary>
        public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            var arrowAngle = MathUtil.DegreeToRad(30);
            var arrowAtan = (float)Math.Atan2(y2 - y1, x2 - x1);
            using (var path = new SKPath())
            {
                if (isClosed)
                {
                    path.MoveTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(arrowAtan + arrowAngle), y1 + pointerSize * (float)Math.Sin(arrowAtan + arrowAngle));
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(arrowAtan - arrowAngle), y1 + pointerSize * (float)Math.Sin(arrowAtan - arrowAngle));
                    path.LineTo(x1, y1);
                }
                else
                {
                    // The open head adds the offsets, so the chevron opens toward (x2, y2), like
                    // the closed variant.
                    path.MoveTo(x1 + pointerSize * (float)Math.Cos(arrowAtan + arrowAngle), y1 + pointerSize * (float)Math.Sin(arrowAtan + arrowAngle));
                    path.LineTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)Math.Cos(arrowAtan - arrowAngle), y1 + pointerSize * (float)Math.Sin(arrowAtan - arrowAngle));
                }
                canvas.DrawPath(path, paint);
            }
        }

        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, SKPaint paint)
            => DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, Util.DrawoutContactParts.Default, paint);

        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
            => DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Up, parts, paint);

        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, SKPaint paint)
            => DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, Util.DrawoutContactParts.Default, paint);

        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
            => DrawDrawoutContact(canvas, x, y, Util.DrawoutContactDirection.Down, parts, paint);

        /// <summary>
        /// yDir is 1 for Down and -1 for Up. Each half is a chevron whose tip points that way, with
        /// arms DrawoutContactSize back. For Down at (0, 0) the first tip is (0, 0) with arms at
        /// (±5, -5). The last half is the same chevron moved DrawoutContactPadding back, with its
        /// tip at (0, -8). With neither flag set the path is empty and nothing shows.
        /// </summary>
        private static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContactDirection direction, Util.DrawoutContactParts parts, SKPaint paint)
        {
            var yDir = direction == Util.DrawoutContactDirection.Down ? 1 : -1;
            using (var path = new SKPath())
            {
                if (parts.HasFlag(Util.DrawoutContactParts.FirstHalf))
                {
                    path.MoveTo(x - DrawoutContactSize, y - DrawoutContactSize * yDir);
                    path.LineTo(x, y);
                    path.LineTo(x + DrawoutContactSize, y - DrawoutContactSize * yDir);
                }
                if (parts.HasFlag(Util.DrawoutContactParts.LastHalf))
                {
                    var yShifted = y - DrawoutContactPadding * yDir;
                    path.MoveTo(x - DrawoutContactSize, yShifted - DrawoutContactSize * yDir);
                    path.LineTo(x, yShifted);
                    path.LineTo(x + DrawoutContactSize, yShifted - DrawoutContactSize * yDir);
                }
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Two opposing arrows whose tips stop two units either side of (x, y): a shaft from y - 8
        /// to y - 2 pointing down and one from y + 8 to y + 2 pointing up, leaving a 4-unit gap.
        /// </summary>
        public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (var path = new SKPath())
            {
                path.MoveTo(x, y - 8);
                path.LineTo(x, y - 2);

                path.MoveTo(x - 2, y - 4);
                path.LineTo(x, y - 2);
                path.LineTo(x + 2, y - 4);

                path.MoveTo(x, y + 8);
                path.LineTo(x, y + 2);

                path.MoveTo(x - 2, y + 4);
                path.LineTo(x, y + 2);
                path.LineTo(x + 2, y + 4);

                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Three horizontal strokes, each 4 units lower than the last, centred on x and shrinking
        /// from 16 to 12 to 8 units wide, with the widest at y.
        /// </summary>
        public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (var path = new SKPath())
            {
                path.MoveTo(x - 8, y);
                path.LineTo(x + 8, y);

                path.MoveTo(x - 6, y + 4);
                path.LineTo(x + 6, y + 4);

                path.MoveTo(x - 4, y + 8);
                path.LineTo(x + 4, y + 8);

                canvas.DrawPath(path, paint);
            }
        }

        public static void DrawEarthWithConnector(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            // The earth hangs EarthConnectorSize below (x, y), so the whole symbol spans y to y +
            // 20.
            canvas.DrawLine(x, y, x, y + EarthConnectorSize, paint);
            DrawEarth(canvas, x, y + EarthConnectorSize, paint);
        }

        /// <summary>
        /// Takes an end angle rather than a sweep. The start is normalized and the sweep derived
        /// through MathUtil before Skia's AddArc, which measures degrees clockwise from the
        /// positive x-axis.
        /// </summary>
        public static void DrawArc(this SKCanvas canvas, SKRect oval, float startAngle, float endAngle, SKPaint paint)
        {
            using (var path = new SKPath())
            {
                var start = MathUtil.NormalizeDegree(startAngle);
                var sweep = MathUtil.GetSweepAngleDegrees(start, endAngle);

                path.AddArc(oval, start, sweep);
                canvas.DrawPath(path, paint);
            }
        }

        #endregion Shapes
    }
}
