/*
 * Static SkiaSharp extension helpers on SKCanvas and SKPaint that draw the small symbols of a
 * scheme (arrowheads, drawout contact chevrons, discharger gaps, earth marks, arcs, rectangles)
 * and style paints from weight values, plus shared enums, colors and size constants. Most symbol
 * methods build a temporary SKPath, released by a using declaration, and draw it with a single
 * DrawPath call using the caller's paint, which the drawing methods never change. Styling is
 * separate: SetStrokeWidth and SetPathEffect mutate the paint only when the weight passes their
 * thresholds, so callers apply them before drawing. The four public drawout contact overloads all
 * funnel into one private method that mirrors the geometry with a sign factor.
 */
using System;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme
{
    public static class Draw
    {
        public enum ArrowType : byte
        {
            /// <summary>
            /// Values start at 1, so default(ArrowType) is 0 and matches no named member.
            /// </summary>
            Single = 1,
            Double = 2
        }

        public enum FlowDirection : byte
        {
            /// <summary>
            /// None is 0, so it is the value an unset field of this type holds.
            /// </summary>
            None = 0,
            Up = 1,
            Down = 2,
            Left = 3,
            Right = 4
        }

        public enum LineStyle : byte
        {
            /// <summary>
            /// No member is 0, so an unset LineStyle is 0; SetPathEffect sends it to its default
            /// branch and leaves the paint's effect unchanged.
            /// </summary>
            Solid = 1,
            Dash = 2,
            Dot = 3,
            DashDot = 4
        }

        public enum TextAlignment : byte
        {
            Left = 1,
            Center = 2,
            Right = 3
        }

        /// <summary>
        /// Members are bit values meant to be OR-ed, e.g. Bold | Underline = 1 | 4 = 5; Normal (0)
        /// means no bit is set.
        /// </summary>
        [Flags]
        public enum TextStyles : byte
        {
            Normal = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            StrikeOut = 8,
        }

        public enum TextVerticalAlignment : byte
        {
            Top = 1,
            Center = 2,
            Bottom = 3
        }

        #region Colors

        /// <summary>
        /// Several colors share one RGB value (this one, ColorAnalogIsUnreliable and
        /// ColorIsNotVoltagedDefault are all white), but each is its own field, so changing one
        /// leaves the others as they are.
        /// </summary>
        public static readonly SKColor ColorUnreliable = new SKColor(255, 255, 255);
        public static readonly SKColor ColorUnreliableRaldeza = new SKColor(255, 53, 255);
        public static readonly SKColor ColorProcessDevice = new SKColor(220, 200, 40);
        public static readonly SKColor ColorFailure = new SKColor(255, 0, 0);
        public static readonly SKColor ColorManuallySet = new SKColor(50, 205, 50);
        public static readonly SKColor ColorAbnormalStatus = new SKColor(255, 152, 0);
        public static readonly SKColor ColorNormalStatusOff = new SKColor(244, 67, 54);
        public static readonly SKColor ColorHasTmProvider = new SKColor(33, 150, 243);
        public static readonly SKColor ColorLampOnDefault = new SKColor(0, 128, 0);
        public static readonly SKColor ColorLampOffDefault = new SKColor(255, 0, 0);
        public static readonly SKColor ColorIsNotVoltagedDefault = new SKColor(255, 255, 255);
        public static readonly SKColor ColorIsGroundedDefault = new SKColor(205, 255, 155);
        public static readonly SKColor ColorPermittedGround = new SKColor(205, 255, 155);
        public static readonly SKColor ColorAnalogIsUnreliable = new SKColor(255, 255, 255);
        public static readonly SKColor ColorAnalogIsWarning = new SKColor(255, 255, 0);
        public static readonly SKColor ColorAnalogIsAlarm = new SKColor(255, 82, 82);
        /// <summary>
        /// Same RGB as ColorAbnormalStatus above, yet a separate field.
        /// </summary>
        public static readonly SKColor ColorHasAbnormalStatus = new SKColor(255, 152, 0);
        public static readonly SKColor ColorHasNormalOffStatus = new SKColor(244, 67, 54);
        public static readonly SKColor ColorIsInTopologyTrace = new SKColor(255, 87, 34);
        public static readonly SKColor ColorNavigatorSelection = new SKColor(255, 0, 0);
        public static readonly SKColor ColorDefaultBorder = new SKColor(16, 16, 16);
        public static readonly SKColor ColorDateTime = new SKColor(255, 190, 0); // amber
        public static readonly SKColor ColorUnreliableGazprom = new SKColor(255, 53, 255);
        public static readonly byte NavigatorAlphaLevel = 80;

        #endregion

        /// <summary>
        /// Compared with &lt;=, so a weight of exactly 0.25 still gets no dash effect.
        /// </summary>
        private static readonly float MinWeightToRenderDashLines = .25F;
        /// <summary>
        /// Intervals alternate on and off lengths with phase 0: a 6-unit dash then a 3-unit gap,
        /// repeating.
        /// </summary>
        private static readonly SKPathEffect LineStyleDash = SKPathEffect.CreateDash(new[] { 6F, 3 }, 0);
        private static readonly SKPathEffect LineStyleDot = SKPathEffect.CreateDash(new[] { 2F, 3 }, 0);
        /// <summary>
        /// Pattern of four intervals: 6 on, 3 off, 2 on, 3 off, giving dash, gap, dot, gap.
        /// </summary>
        private static readonly SKPathEffect LineStyleDashDot = SKPathEffect.CreateDash(new[] { 6F, 3, 2, 3 }, 0);

        public const int BusBarWeight = 5;
        public static readonly float DefaultFontSize = 8;
        public const float EarthHeight = 6;
        public const float EarthBasicWidth = 12;
        public const float DrawoutContactSize = 4;
        public const float DrawoutContactPadding = 5;
        /// <summary>
        /// Works out to 8, and the reversed padding below to 10; DrawDrawoutContact uses these as
        /// the offsets of the extra chevrons.
        /// </summary>
        public const float DrawoutSpecialContactPadding = DrawoutContactPadding + 3;
        public const float DrawoutReversedContactPadding = DrawoutSpecialContactPadding + 2;
        public const float DrawoutTrolleyHeight = 48;

        /// <summary>
        /// Draws whatever rectangle Util.RectInCenter returns; the shape itself comes from that
        /// helper.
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

        public static void DrawRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
        {
            canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
        }

        public static void DrawRoundRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, float cornerRadius, SKPaint paint)
        {
            // This SKRoundRect constructor applies cornerRadius to both the x and y radius of
            // every corner.
            canvas.DrawRoundRect(new SKRoundRect(new SKRect(x1, y1, x2, y2), cornerRadius), paint);
        }

        /// <summary>
        /// Draws only the arrowhead at (x2,y2); (x1,y1) just sets the direction and no shaft is
        /// drawn. Each wing goes back from the tip by pointerSize at ±30°. Example: (0,0) to
        /// (10,0), pointerSize 4 gives rad 0 and wing ends (6.54,-2) and (6.54,2).
        /// </summary>
        public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            var angle = MathUtil.DegreeToRad(30);
            var rad = (float)Math.Atan2(y2 - y1, x2 - x1);

            using var path = new SKPath();

            // Closed returns to the tip, forming a triangle that a Fill paint can fill; open is a
            // two-segment V with no closing edge.
            if (isClosed)
            {
                path.MoveTo(x2, y2);
                path.LineTo(x2 - pointerSize * (float)Math.Cos(rad + angle), y2 - pointerSize * (float)Math.Sin(rad + angle));
                path.LineTo(x2 - pointerSize * (float)Math.Cos(rad - angle), y2 - pointerSize * (float)Math.Sin(rad - angle));
                path.LineTo(x2, y2);
            }
            else
            {
                path.MoveTo(x2 - pointerSize * (float)Math.Cos(rad + angle), y2 - pointerSize * (float)Math.Sin(rad + angle));
                path.LineTo(x2, y2);
                path.LineTo(x2 - pointerSize * (float)Math.Cos(rad - angle), y2 - pointerSize * (float)Math.Sin(rad - angle));
            }

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Mirror of DrawArrow: the head sits at (x1,y1), and the wings are added rather than
        /// subtracted, so they run toward (x2,y2) and the tip points away from it.
        /// </summary>
        public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
        {
            var angle = MathUtil.DegreeToRad(30);
            var rad = (float)Math.Atan2(y2 - y1, x2 - x1);

            using var path = new SKPath();

            // The closed variant adds to (x1,y1), which puts the triangle over the shaft, like the
            // open variant below.
            if (isClosed)
            {
                path.MoveTo(x1, y1);
                path.LineTo(x1 + pointerSize * (float)Math.Cos(rad + angle), y1 + pointerSize * (float)Math.Sin(rad + angle));
                path.LineTo(x1 + pointerSize * (float)Math.Cos(rad - angle), y1 + pointerSize * (float)Math.Sin(rad - angle));
                path.LineTo(x1, y1);
            }
            else
            {
                path.MoveTo(x1 + pointerSize * (float)Math.Cos(rad + angle), y1 + pointerSize * (float)Math.Sin(rad + angle));
                path.LineTo(x1, y1);
                path.LineTo(x1 + pointerSize * (float)Math.Cos(rad - angle), y1 + pointerSize * (float)Math.Sin(rad - angle));
            }
            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Convenience overload that passes Util.DrawoutContactParts.Default as the parts.
        /// </summary>
        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            DrawDrawoutContact(
                canvas, 
                x,
                y, 
                Util.DrawoutContactDirection.Up, 
                Util.DrawoutContactParts.Default,
                paint);
        }

        public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
        {
            DrawDrawoutContact(
                canvas, 
                x,
                y, 
                Util.DrawoutContactDirection.Up, 
                parts,
                paint);
        }

        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            DrawDrawoutContact(
                canvas, 
                x,
                y, 
                Util.DrawoutContactDirection.Down, 
                Util.DrawoutContactParts.Default,
                paint);
        }

        public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
        {
            DrawDrawoutContact(
                canvas, 
                x,
                y, 
                Util.DrawoutContactDirection.Down, 
                parts,
                paint);
        }

        /// <summary>
        /// factor is +1 for Down and -1 for Up, so every y offset is mirrored. Each flag in parts
        /// adds its own chevron to one path, so flags combine and are drawn in a single call.
        /// Example, Down with y=100: FirstHalf tip 100 with arms at 96, LastHalf tip 95,
        /// SpecialLastHalf tip 92 with a bar at 92, ReversedLastHalf tip 90 with arms at 94.
        /// </summary>
        private static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContactDirection direction, Util.DrawoutContactParts parts, SKPaint paint)
        {
            float factor = direction == Util.DrawoutContactDirection.Down ? 1.0F : -1.0F;

            using var path = new SKPath();

            if (parts.HasFlag(Util.DrawoutContactParts.FirstHalf))
            {
                // Arms sit at y - 4*factor: above the tip for Down, so the V points down; below it
                // for Up.
                path.MoveTo(x - DrawoutContactSize, y - DrawoutContactSize * factor);
                path.LineTo(x, y);
                path.LineTo(x + DrawoutContactSize, y - DrawoutContactSize * factor);
            }

            if (parts.HasFlag(Util.DrawoutContactParts.LastHalf))
            {
                // A second chevron of the same shape, moved back from the tip by the 5-unit
                // padding, giving a doubled mark.
                float yOffset = y - DrawoutContactPadding * factor;
                path.MoveTo(x - DrawoutContactSize, yOffset - DrawoutContactSize * factor);
                path.LineTo(x, yOffset);
                path.LineTo(x + DrawoutContactSize, yOffset - DrawoutContactSize * factor);
            }

            if (parts.HasFlag(Util.DrawoutContactParts.SpecialLastHalf))
            {
                float yOffset = y - DrawoutSpecialContactPadding * factor;
                path.MoveTo(x - DrawoutContactSize, yOffset - DrawoutContactSize * factor);
                path.LineTo(x, yOffset);
                path.LineTo(x + DrawoutContactSize, yOffset - DrawoutContactSize * factor);
                // The horizontal bar spans the chevron's full 8-unit width through its tip.
                path.MoveTo(x - DrawoutContactSize, yOffset);
                path.LineTo(x + DrawoutContactSize, yOffset);
            }

            if (parts.HasFlag(Util.DrawoutContactParts.ReversedLastHalf))
            {
                float yOffset = y - DrawoutReversedContactPadding * factor;
                // Arms use + instead of -, so this chevron points the opposite way to the others.
                path.MoveTo(x - DrawoutContactSize, yOffset + DrawoutContactSize * factor);
                path.LineTo(x, yOffset);
                path.LineTo(x + DrawoutContactSize, yOffset + DrawoutContactSize * factor);
            }

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Fixed size in canvas units: a 6-unit vertical stroke up from (x,y), a short tick at
        /// mid-height to x+1, and a bent stroke from (x+3,y) through (x+1,y-3) to (x+3,y-6).
        /// </summary>
        public static void DrawDrawoutUnderCheckupSpecial(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using var path = new SKPath();

            path.MoveTo(x, y);
            path.LineTo(x, y - 6);
            path.MoveTo(x, y - 3);
            path.LineTo(x + 1, y - 3);
            path.MoveTo(x + 3, y);
            path.LineTo(x + 1, y - 3);
            path.LineTo(x + 3, y - 6);

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Two stems, from y-8 to y-2 and from y+8 to y+2, whose arrowheads face each other across
        /// a 4-unit gap centred on y.
        /// </summary>
        public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            canvas.DrawLine(x, y - 8, x, y - 2, paint);
            DrawDischargerGapArrowDown(canvas, x, y - 2, paint);

            canvas.DrawLine(x, y + 8, x, y + 2, paint);
            DrawDischargerGapArrowUp(canvas, x, y + 2, paint);
        }

        /// <summary>
        /// Upper half of DrawDischargerGap only: the stem above y and its downward head.
        /// </summary>
        public static void DrawHalfDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            canvas.DrawLine(x, y - 8, x, y - 2, paint);
            DrawDischargerGapArrowDown(canvas, x, y - 2, paint);
        }

        /// <summary>
        /// Wing ends lie 2 units above the tip, so the head points down toward increasing y.
        /// </summary>
        public static void DrawDischargerGapArrowDown(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            canvas.DrawLine(x, y, x - 2, y - 2, paint);
            canvas.DrawLine(x, y, x + 2, y - 2, paint);
        }

        public static void DrawDischargerGapArrowUp(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            canvas.DrawLine(x, y, x - 2, y + 2, paint);
            canvas.DrawLine(x, y, x + 2, y + 2, paint);
        }

        /// <summary>
        /// Three horizontal strokes 12, 8 and 4 units wide at y, y+3 and y+6. The 12-unit width and
        /// 6-unit height equal the values of EarthBasicWidth and EarthHeight.
        /// </summary>
        public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
        {
            using var path = new SKPath();
            
            path.MoveTo(x - 6, y);
            path.LineTo(x + 6, y);

            path.MoveTo(x - 4, y + 3);
            path.LineTo(x + 4, y + 3);

            path.MoveTo(x - 2, y + 6);
            path.LineTo(x + 2, y + 6);

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// SKPath.AddArc takes a start angle and a sweep, not an end angle, so the end is turned
        /// into a sweep relative to the normalized start by MathUtil.GetSweepAngleDegrees.
        /// </summary>
        public static void DrawArc(this SKCanvas canvas, SKRect oval, float startAngle, float endAngle, SKPaint paint)
        {
            using var path = new SKPath();
            
            float normalizedStartAngle = MathUtil.NormalizeDegree(startAngle);
            float sweepAngle = MathUtil.GetSweepAngleDegrees(normalizedStartAngle, endAngle);
            path.AddArc(oval, normalizedStartAngle, sweepAngle);
            
            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Устанавливает ширину линии определенным образом
        /// </summary>
        public static void SetStrokeWidth(this SKPaint paint, float weight, float possibleWeight)
        {
            // Only a possibleWeight above 1 sets the width. At 1 or below the paint keeps whatever
            // StrokeWidth it already had.
            if (possibleWeight > 1)
            {
                paint.StrokeWidth = weight;
            }
        }

        /// <summary>
        /// Устанавливает стиль у линии определенным образом
        /// </summary>
        public static void SetPathEffect(this SKPaint paint, SettingsSchemeLineStyle style, float possibleWeight)
        {
            // Thin lines (weight 0.25 or less) keep their current path effect, so a paint reused
            // from earlier drawing is not cleared here.
            if (possibleWeight <= MinWeightToRenderDashLines)
            {
                return;
            }

            switch (style)
            {
                case SettingsSchemeLineStyle.DashLine:
                    paint.PathEffect = LineStyleDash;
                    break;
                case SettingsSchemeLineStyle.DotLine:
                    paint.PathEffect = LineStyleDot;
                    break;
                case SettingsSchemeLineStyle.DashDotLine:
                    paint.PathEffect = LineStyleDashDot;
                    break;
                // Solid and any other value leave PathEffect as it is; nothing resets it to null.
                default:
                    break; // not processed
            }
        }

        /// <summary>
        /// Same threshold and mapping as the overload above, keyed by this class's LineStyle enum
        /// instead of SettingsSchemeLineStyle.
        /// </summary>
        public static void SetPathEffect(this SKPaint paint, LineStyle style, float possibleWeight)
        {
            if (possibleWeight <= MinWeightToRenderDashLines)
            {
                return;
            }

            switch (style)
            {
                case LineStyle.Dash:
                    paint.PathEffect = LineStyleDash;
                    break;
                case LineStyle.Dot:
                    paint.PathEffect = LineStyleDot;
                    break;
                case LineStyle.DashDot:
                    paint.PathEffect = LineStyleDashDot;
                    break;
                // Reached by Solid and by the unset value 0; the paint keeps its existing path
                // effect.
                default:
                    break; // not processed
            }
        }
    }
}
