/*
 * Holds the shared status colors and the SKCanvas extension methods that element Paint methods use
 * to draw primitives, arrowheads and status marks in the element's local coordinates. Each method
 * creates its own SKPath and SKPaint in using blocks and disposes them after drawing, except where
 * the caller passes in a paint. The mark methods (manual set, operative lock, unreliable, failure)
 * counter-rotate the canvas by the element's RotateAngle so the mark stays upright, then restore
 * the canvas. DrawManualMarkWithHand is a mutable static switch that DrawManuallySetMark reads on
 * every call.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    using Elements;

    public static class Draw
    {
        //Белый
        public static readonly SKColor ColorUnreliable = new SKColor(255, 255, 255);
        //Оранжевый
        public static readonly SKColor ColorProcessDevice = new SKColor(220, 200, 40);
        //Красный
        public static readonly SKColor ColorFailure = new SKColor(255, 0, 0);
        //Ярко-зелёный
        public static readonly SKColor ColorManuallySet = new SKColor(50, 205, 50);

        /// <summary>
        /// These are the fallback lamp colors for the on and off states.
        /// </summary>
        public static readonly SKColor ColorLampOnDefault = new SKColor(0, 128, 0);
        public static readonly SKColor ColorLampOffDefault = new SKColor(255, 0, 0);

        public static readonly SKColor ColorIsNotVoltaged = new SKColor(255, 255, 255);
        public static readonly SKColor ColorIsGrounded = new SKColor(205, 255, 155);
        public static readonly SKColor ColorPortableGroundIsAllowed = new SKColor(255, 0, 0);

        /// <summary>
        /// The measurement colors reuse values from above: white is the same as ColorUnreliable,
        /// and red is the same as ColorFailure.
        /// </summary>
        public static readonly SKColor ColorMeasurementUnreliable = new SKColor(255, 255, 255);
        public static readonly SKColor ColorMeasurementAlarm3 = new SKColor(255, 255, 0);
        public static readonly SKColor ColorMeasurementAlarm4 = new SKColor(255, 0, 0);

        /// <summary>
        /// This is a process-wide switch read by DrawManuallySetMark. True draws the filled hand
        /// glyph and false draws a plain 6 by 6 square. Changing it affects every later paint of
        /// every element.
        /// </summary>
        public static bool DrawManualMarkWithHand = true;


        /// <summary>
        /// The centered helpers leave the rectangle geometry to Util and only issue the draw call.
        /// </summary>
        public static void DrawRectInCenter(this SKCanvas canvas, float widthRadius, float heightRadius, SKPaint paint)
        {
            canvas.DrawRect(Util.RectInCenter(widthRadius, heightRadius), paint);
        }
        public static void DrawSquareInCenter(this SKCanvas canvas, float radius, SKPaint paint)
        {
            canvas.DrawRect(Util.SquareInCenter(radius), paint);
        }
        public static void DrawSquare(this SKCanvas canvas, float x, float y, float radius, SKPaint paint)
        {
            canvas.DrawRect(Util.Square(x, y, radius), paint);
        }
        /// <summary>
        /// Takes two corners, left-top and right-bottom, not a width and height. For example, (2,
        /// 3, 10, 8) covers an area 8 wide and 5 high.
        /// </summary>
        public static void DrawRect(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
        {
            canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
        }

        /// <summary>
        /// Draws only the head, with its tip at (x2,y2), pointing along the direction from (x1,y1);
        /// the shaft is not drawn. Each wing ends pointerSize back from the tip, 30 degrees to
        /// either side of the line. Example: from (0,0) to (10,0) with size 6, the angle is 0 and
        /// the wings end at about (4.80, -3) and (4.80, 3).
        /// </summary>
        public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            float arrowAngle = Utils.MathUtil.DegreeToRad(30);
            // Atan2 returns 0 for a zero-length segment, so when both end points are equal the
            // head points along +x.
            float angle = (float)System.Math.Atan2(y2 - y1, x2 - x1);
            using (SKPath path = new SKPath())
            {
                // Closed draws the tip, both wings and back to the tip as one contour, which a
                // fill paint fills as a triangle. Open draws wing, tip, wing as two stroked
                // segments.
                if (isClosed)
                {
                    path.MoveTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)System.Math.Cos(angle + arrowAngle), y2 - pointerSize * (float)System.Math.Sin(angle + arrowAngle));
                    path.LineTo(x2 - pointerSize * (float)System.Math.Cos(angle - arrowAngle), y2 - pointerSize * (float)System.Math.Sin(angle - arrowAngle));
                    path.LineTo(x2, y2);
                }
                else
                {
                    path.MoveTo(x2 - pointerSize * (float)System.Math.Cos(angle + arrowAngle), y2 - pointerSize * (float)System.Math.Sin(angle + arrowAngle));
                    path.LineTo(x2, y2);
                    path.LineTo(x2 - pointerSize * (float)System.Math.Cos(angle - arrowAngle), y2 - pointerSize * (float)System.Math.Sin(angle - arrowAngle));
                }
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Puts the head at (x1,y1), pointing away from (x2,y2). Both branches add the offsets, so
        /// the wings lie along the line.
        /// </summary>
        public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            float arrowAngle = Utils.MathUtil.DegreeToRad(30);
            // Example: from (0,0) to (10,0) with size 6, the wings end at about (5.20, 3) and
            // (5.20, -3), so the head points at the origin.
            float angle = (float)System.Math.Atan2(y2 - y1, x2 - x1);
            using (SKPath path = new SKPath())
            {
                if (isClosed)
                {
                    path.MoveTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)System.Math.Cos(angle + arrowAngle), y1 + pointerSize * (float)System.Math.Sin(angle + arrowAngle));
                    path.LineTo(x1 + pointerSize * (float)System.Math.Cos(angle - arrowAngle), y1 + pointerSize * (float)System.Math.Sin(angle - arrowAngle));
                    path.LineTo(x1, y1);
                }
                else
                {
                    path.MoveTo(x1 + pointerSize * (float)System.Math.Cos(angle + arrowAngle), y1 + pointerSize * (float)System.Math.Sin(angle + arrowAngle));
                    path.LineTo(x1, y1);
                    path.LineTo(x1 + pointerSize * (float)System.Math.Cos(angle - arrowAngle), y1 + pointerSize * (float)System.Math.Sin(angle - arrowAngle));
                }
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Draws one or two chevrons for a draw-out contact. With Down, sign is +1, so the arms sit
        /// 4 units above the tip and the chevron points down; otherwise sign is -1 and it points
        /// up. The second chevron sits 5 units back against that direction. Example: Down at y=10
        /// gives tips at 10 and 5, with arms at 6 and 1.
        /// </summary>
        public static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContacts flags, SKPaint paint)
        {
            float sign = flags.HasFlag(Util.DrawoutContacts.Down) ? 1 : -1;
            float y2 = y - 5 * sign;
            using (SKPath path = new SKPath())
            {
                // LastHalfOnly drops the first chevron and FirstHalfOnly drops the second. With
                // both flags set the path stays empty and nothing is drawn.
                if (!flags.HasFlag(Util.DrawoutContacts.LastHalfOnly))
                {
                    path.MoveTo(x - 4, y - 4 * sign);
                    path.LineTo(x, y);
                    path.LineTo(x + 4, y - 4 * sign);
                }
                if (!flags.HasFlag(Util.DrawoutContacts.FirstHalfOnly))
                {
                    path.MoveTo(x - 4, y2 - 4 * sign);
                    path.LineTo(x, y2);
                    path.LineTo(x + 4, y2 - 4 * sign);
                }

                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// Draws two vertical leads, each running from 8 to 2 units away from (x,y) on its own
        /// side. Each lead ends in a small chevron whose tip points at the center, leaving a 4-unit
        /// gap between the tips.
        /// </summary>
        public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (SKPath path = new SKPath())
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

        public static void DrawManuallySetMark(this SKCanvas canvas, float x, float y, Element element)
        {
            // The counter-rotation turns about the current origin, not about (x,y), so (x,y) is
            // measured in the unrotated frame. Save and Restore run only when the angle is nonzero
            // and must stay paired on the same condition.
            if (element.RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-element.RotateAngle);
            }
            if (DrawManualMarkWithHand)
            {
                using (SKPath path = new SKPath())
                using (SKPaint paint = new SKPaint())
                {
                    // The hand glyph fits in the box from x0 to x0+10 and from y0-11 to y0. That
                    // is x-6 to x+4 and y-5 to y+6.
                    float x0 = x - 6;
                    float y0 = y + 6;

                    path.MoveTo(x0 + 2, y0 - 0);
                    path.LineTo(x0 + 2, y0 - 1);
                    path.LineTo(x0 + 1, y0 - 1);
                    path.LineTo(x0 + 1, y0 - 2);
                    path.LineTo(x0 + 0, y0 - 2);
                    path.LineTo(x0 + 0, y0 - 8);
                    path.LineTo(x0 + 1, y0 - 8);
                    path.LineTo(x0 + 1, y0 - 9);
                    path.LineTo(x0 + 2, y0 - 9);
                    path.LineTo(x0 + 2, y0 - 10);
                    path.LineTo(x0 + 4, y0 - 10);
                    path.LineTo(x0 + 4, y0 - 11);
                    path.LineTo(x0 + 6, y0 - 11);
                    path.LineTo(x0 + 6, y0 - 10);
                    path.LineTo(x0 + 8, y0 - 10);
                    path.LineTo(x0 + 8, y0 - 9);
                    path.LineTo(x0 + 10, y0 - 9);
                    path.LineTo(x0 + 10, y0 - 2);
                    path.LineTo(x0 + 9, y0 - 2);
                    path.LineTo(x0 + 9, y0 - 0);
                    // The glyph is filled in ColorManuallySet first, then outlined in white along
                    // the same path, so the outline stays on top of the fill.
                    path.Close();
                    paint.Color = ColorManuallySet;
                    paint.IsStroke = false;
                    canvas.DrawPath(path, paint);
                    paint.Color = SKColors.White;
                    paint.IsStroke = true;
                    paint.StrokeWidth = 1;
                    canvas.DrawPath(path, paint);

                    // Four short white lines split the upper part of the glyph into fingers.
                    canvas.DrawLine(x0 + 2, y0 - 10, x0 + 2, y0 - 6, paint);
                    canvas.DrawLine(x0 + 4, y0 - 11, x0 + 4, y0 - 7, paint);
                    canvas.DrawLine(x0 + 6, y0 - 11, x0 + 6, y0 - 7, paint);
                    canvas.DrawLine(x0 + 8, y0 - 10, x0 + 8, y0 - 8, paint);
                    
                }
            }
            else
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.Color = ColorManuallySet;
                    // This fallback mark is a 6 by 6 square centered on (x,y), drawn with the
                    // default fill style.
                    canvas.DrawRect(new SKRect(x - 3, y - 3, x + 3, y + 3), paint);
                }
            }
            if (element.RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws the operative-lock mark using the same counter-rotation and the same x0/y0 anchor
        /// as the manual mark, so both marks land in about the same spot when given one point. The
        /// body is a 10 by 7 rectangle from y0-7 to y0, filled and then outlined. Short lines add
        /// detail on the body, and grey lines up to y0-11 draw a top part above it.
        /// </summary>
        public static void DrawOperLockMark(this SKCanvas canvas, float x, float y, Element element)
        {
            if (element.RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-element.RotateAngle);
            }
            using (SKPath path = new SKPath())
            using (SKPaint paint = new SKPaint())
            {
                float x0 = x - 6;
                float y0 = y + 6;

                path.MoveTo(x0 + 0, y0 - 0);
                path.LineTo(x0 + 10, y0);
                path.LineTo(x0 + 10, y0 - 7);
                path.LineTo(x0 + 0, y0 - 7);
                path.Close();
                paint.Color = new SKColor(249, 228, 150);
                paint.IsStroke = false;
                canvas.DrawPath(path, paint);
                paint.Color = new SKColor(220, 134, 47);
                paint.IsStroke = true;
                paint.StrokeWidth = 1;
                canvas.DrawPath(path, paint);

                paint.Color = new SKColor(220, 134, 47);
                canvas.DrawLine(x0 + 2, y0 - 2, x0 + 3, y0 - 2, paint);
                canvas.DrawLine(x0 + 2, y0 - 5, x0 + 3, y0 - 5, paint);
                canvas.DrawLine(x0 + 7, y0 - 2, x0 + 8, y0 - 2, paint);
                canvas.DrawLine(x0 + 7, y0 - 5, x0 + 8, y0 - 5, paint);
                canvas.DrawLine(x0 + 5, y0 - 2, x0 + 5, y0 - 5, paint);

                paint.Color = new SKColor(210, 210, 210);
                canvas.DrawLine(x0 + 1, y0 - 8, x0 + 3, y0 - 8, paint);
                canvas.DrawLine(x0 + 1, y0 - 9, x0 + 3, y0 - 9, paint);
                canvas.DrawLine(x0 + 7, y0 - 8, x0 + 9, y0 - 8, paint);
                canvas.DrawLine(x0 + 7, y0 - 9, x0 + 9, y0 - 9, paint);
                canvas.DrawLine(x0 + 1, y0 - 10, x0 + 9, y0 - 10, paint);
                canvas.DrawLine(x0 + 2, y0 - 11, x0 + 8, y0 - 11, paint);
            }
            if (element.RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Marks an unreliable state with an upright '?' over a background. The background is a
        /// circle for Pump, a square for other elements, and nothing for Valve. Unlike the other
        /// marks, this one saves and rotates even when the angle is 0.
        /// </summary>
        public static void DrawUnreliableMark(this SKCanvas canvas, float x, float y, float radius, Element element, SKPaint paint)
        {
            canvas.Save();
            canvas.RotateDegrees(-element.RotateAngle);
            using (SKPaint p = new SKPaint())
            {
                p.Color = ColorUnreliable;
                if (element is Pump)
                {
                    canvas.DrawCircle(x, y, radius - 1, p);
                }
                else if (!(element is Valve))
                {
                    DrawSquare(canvas, x, y, radius - 1, p);
                }
            }

            // The caller's paint is changed here and stays changed after return: text size,
            // antialiasing, bold typeface, centered alignment and fill style. Its color is kept,
            // so the '?' takes the caller's color. Example: radius 6 gives an 8 pt text size and a
            // baseline at y+4.
            paint.TextSize = Util.FontPtToPx(radius * 2 - 4);
            paint.IsAntialias = true;
            paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
            paint.TextAlign = SKTextAlign.Center;
            paint.IsStroke = false;
            canvas.DrawText("?", x, y + radius - 2, paint);
            canvas.Restore();
        }

        /// <summary>
        /// Draws a red 2-pixel line between the two given points, counter-rotated like the other
        /// marks. Breaker passes a diagonal to cross out its square.
        /// </summary>
        public static void DrawFailureMark(this SKCanvas canvas, float x1, float y1, float x2, float y2, Element element)
        {
            if (element.RotateAngle != 0)
            {
                canvas.Save();
                canvas.RotateDegrees(-element.RotateAngle);
            }
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = ColorFailure;
                paint.IsStroke = true;
                paint.StrokeWidth = 2;
                canvas.DrawLine(x1, y1, x2, y2, paint);
            }
            if (element.RotateAngle != 0)
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// Draws the ground sign as three horizontal strokes centered on x. They sit at y, y+3 and
        /// y+6 and are 12, 8 and 4 units wide.
        /// </summary>
        public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using (SKPath path = new SKPath())
            {
                path.MoveTo(x - 6, y);
                path.LineTo(x + 6, y);

                path.MoveTo(x - 4, y + 3);
                path.LineTo(x + 4, y + 3);

                path.MoveTo(x - 2, y + 6);
                path.LineTo(x + 2, y + 6);

                canvas.DrawPath(path, paint);
            }
        }
    }
}
