/*
 * Lays out and paints a multi-line text element whose box is measured from its text instead of
 * being fixed. UpdateText takes the value string and an alarm colour from an analog telemetry
 * reference, then calls Resize. Resize splits MainText on newlines, measures each line with an 8
 * pt typeface, stores the lines and their padded bounds, and sets _width, _height and X1..Y2 from
 * them. Paint draws the optional background and border, then stacks the stored lines from top to
 * bottom. Paint iterates _textLines, so Resize must have run first and must run again after any
 * change to MainText or Style.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// One line of text together with the rectangle MeasureText returned for it, inflated by
    /// VertPadding above and below.
    /// </summary>
    public struct TextLine
    {
        public string Text { get; set; }

        public SKRect Bound { get; set; }
    }

    public class Text : Element, IResizableElement, IAnalogElement
    {
        private int _width;

        private int _height;

        /// <summary>
        /// Filled by Resize and read by Paint. Resize replaces it with a new list each time it
        /// runs.
        /// </summary>
        private IList<TextLine> _textLines;
        
        public override int Width
        {
            get
            {
                return _width;
            }
        }

        public override int Height
        {
            get
            {
                return _height;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return false;
            }
        }

        public string MainText { get; set; }

        public Modus.TextStyles Style { get; set; }

        public Modus.TextAlignment Alignment { get; set; }

        /// <summary>
        /// Added to the top and bottom of each measured line, so each line's height grows by 4.
        /// </summary>
        private const float VertPadding = 2f;

        /// <summary>
        /// Does nothing unless TmReference is a TmAnalog. The colour starts from ColorDefault.
        /// Unreliable overrides any alarm level, and level 4 is checked before level 3, so a value
        /// flagged with both shows the level 4 colour.
        /// </summary>
        public void UpdateText()
        {
            var tmReference = TmReference as TmAnalog;
            if (tmReference == null) return;

            MainText = tmReference.ValueWithUnitString;
            Color = ColorDefault;
            if (tmReference.IsUnreliable)
            {
                Color = Draw.ColorMeasurementUnreliable;
            }
            else
            {
                if (tmReference.IsAlarmLevel4)
                {
                    Color = Draw.ColorMeasurementAlarm4;
                }
                else if (tmReference.IsAlarmLevel3)
                {
                    Color = Draw.ColorMeasurementAlarm3;
                }
            }

            Resize();
        }

        public void Resize()
        {
            using (var paint = new SKPaint())
            {
                // The size and typeface here match the ones Paint uses, so the measured box fits
                // the drawn text.
                paint.TextSize = Util.FontPtToPx(8f);
                paint.IsAntialias = true;

                var fontStyle = new SKFontStyle(
                    Style.HasFlag(Modus.TextStyles.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Medium,
                    SKFontStyleWidth.Normal,
                    Style.HasFlag(Modus.TextStyles.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, fontStyle);

                _width = 0;
                _height = 0;
                _textLines = new List<TextLine>();
                // Splitting on '\n' alone keeps any '\r' in the line text, and a null MainText
                // throws here.
                foreach (var str in MainText.Split('\n'))
                {
                    var bound = new SKRect();
                    paint.MeasureText(str, ref bound);

                    bound.Inflate(0f, VertPadding);
                    
                    _width = (int) Math.Ceiling(Math.Max(bound.Width, _width));
                    _height += (int) Math.Ceiling(bound.Height);

                    _textLines.Add(new TextLine()
                    {
                        Text = str,
                        Bound = bound
                    });
                }

                // The box is re-anchored at X, Y on every call, so X1..Y2 track the current text
                // size. PrepareBound then runs on the updated corners.
                X1 = X;
                Y1 = Y;

                X2 = X1 + _width;
                Y2 = Y1 + _height;

                PrepareBound();
            }
        }
        
        /// <summary>
        /// Shifts X and Y back by the pair stored in Modus.OldVersionTextPaddings for the current
        /// ScalePower, and unknown scales leave the position unchanged. The shift is subtracted on
        /// every call, so calling this twice shifts the text twice.
        /// </summary>
        public void UpdateOffsetForOldModus()
        {
            if (Modus.OldVersionTextPaddings.TryGetValue((int) ScalePower, out int[] value))
            {
                X -= value[0];
                Y -= value[1];
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            // Background and border span the X2 - X1 by Y2 - Y1 box that Resize set. The fill is
            // drawn first, so the border stays visible on top of it.
            if (BgColor != SKColors.Empty || BorderColor != SKColors.Empty)
            {
                using (var paint = new SKPaint())
                {
                    if (BgColor != SKColors.Empty)
                    {
                        paint.Color = BgColor;
                        paint.IsStroke = false;
                        canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                    }

                    if (BorderColor != SKColors.Empty)
                    {
                        paint.Color = BorderColor;
                        paint.IsStroke = true;
                        canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                    }
                }
            }

            using (var paint = new SKPaint())
            {
                paint.TextSize = Util.FontPtToPx(8f);

                var fontStyle = new SKFontStyle(
                Style.HasFlag(Modus.TextStyles.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Medium,
                SKFontStyleWidth.Normal,
                Style.HasFlag(Modus.TextStyles.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, fontStyle);
                paint.Color = Color;

                var baseline = 0f;
                foreach (var line in _textLines)
                {
                    // Underline and strike-out turn antialiasing off on the shared paint, so it is
                    // switched back on before each line's text is drawn.
                    paint.IsAntialias = true;
                    switch (Alignment)
                    {
                        case Modus.TextAlignment.Center:
                            paint.TextAlign = SKTextAlign.Center;
                            // Bound.Top is negative above the baseline, so subtracting it moves
                            // the text down until the line's padded top edge sits at the running
                            // baseline.
                            canvas.DrawText(line.Text, _width / 2f, baseline - line.Bound.Top, paint);
                            break;

                        case Modus.TextAlignment.Right:
                            paint.TextAlign = SKTextAlign.Right;
                            canvas.DrawText(line.Text, _width, baseline - line.Bound.Top, paint);
                            break;

                        default:
                            paint.TextAlign = SKTextAlign.Left;
                            canvas.DrawText(line.Text, 0f, baseline - line.Bound.Top, paint);
                            break;
                    }

                    var lineX = Alignment == Modus.TextAlignment.Center ? (_width - line.Bound.Width) / 2f
                        : Alignment == Modus.TextAlignment.Right ? _width - line.Bound.Width : 0f;

                    if (Style.HasFlag(Modus.TextStyles.Underline))
                    {
                        paint.IsAntialias = false;
                        // The underline is placed 2 units below the text baseline.
                        canvas.DrawLine(lineX, baseline - line.Bound.Top + 2f, lineX + line.Bound.Width, baseline - line.Bound.Top + 2f, paint);
                    }

                    if (Style.HasFlag(Modus.TextStyles.StrikeOut))
                    {
                        paint.IsAntialias = false;
                        // Strike-out sits halfway down the line's own height, measured from the
                        // running baseline, so each line is struck through.
                        canvas.DrawLine(lineX, baseline + line.Bound.Height / 2, lineX + line.Bound.Width, baseline + line.Bound.Height / 2, paint);
                    }

                    // Each line advances by its own padded height, the same per-line values that
                    // Resize summed into _height.
                    baseline += line.Bound.Height;
                }
            }
        }
    }
}
