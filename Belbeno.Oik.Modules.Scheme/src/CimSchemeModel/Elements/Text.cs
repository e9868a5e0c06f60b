/*
 * Renders MainText as a rich-text block whose size comes from measuring the laid-out text.
 * UpdateText passes the string of the main analog, or failing that the main accumulator, to
 * UpdateTextIfChanged and then updates the colour. Resize rebuilds the style and text block,
 * measures it and resets the bounds. Paint draws the background and border, then the text, then
 * the analog marks. Width and Height stay 0 until Resize has run, and Paint uses the block as it
 * was last built.
 */
using System;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;
using Topten.RichTextKit;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Text : AnalogElement
    {
        private int _width;
        private int _height;

        public override int Width => _width;
        public override int Height => _height;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;

        public float FontSize { get; set; }
        public Draw.TextStyles Style { get; set; }
        public Draw.TextAlignment TextAlignment { get; set; }

        private readonly TextBlock _textBlock = new TextBlock();
        private Style _textBlockStyle = new Style();

        /// <summary>
        /// With neither an analog nor an accumulator bound, nothing changes and the text keeps its
        /// last value.
        /// </summary>
        public override void UpdateText()
        {
            if (MainTmAnalog != null)
            {
                UpdateTextIfChanged(MainTmAnalog.ValueWithUnitString);
                UpdateColorBasedOnAnalog();
            }
            else if (MainTmAccum != null)
            {
                UpdateTextIfChanged(MainTmAccum.ValueWithUnitString);
                UpdateColorBasedOnAccum();
            }
        }

        /// <summary>
        /// A new Style is built on each call so that font size, colour and style flags take effect.
        /// The point size is converted to pixels, and Bold maps to weight 700 while normal text
        /// uses 400.
        /// </summary>
        public override void Resize()
        {
            _textBlockStyle = new Style
            {
                FontFamily = FontUtil.DefaultFontFamily,
                FontSize = Util.FontPtToPx(FontSize),
                TextColor = Color,
                FontWeight = Style.HasFlag(Draw.TextStyles.Bold) ? 700 : 400,
                FontItalic = Style.HasFlag(Draw.TextStyles.Italic),
                Underline = Style.HasFlag(Draw.TextStyles.Underline) ? UnderlineStyle.Solid : UnderlineStyle.None,
                StrikeThrough = Style.HasFlag(Draw.TextStyles.StrikeOut) ? StrikeThroughStyle.Solid : StrikeThroughStyle.None
            };
            // Clearing first stops the block from keeping the previous text alongside the new
            // text.
            _textBlock.Clear();
            _textBlock.AddText(MainText, _textBlockStyle);

            switch (TextAlignment)
            {
                case Draw.TextAlignment.Center:
                    _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Center;
                    break;
                case Draw.TextAlignment.Right:
                    _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Right;
                    break;
                default:
                    _textBlock.Alignment = Topten.RichTextKit.TextAlignment.Left;
                    break;
            }

            // Ceiling keeps the box from cutting off a partial pixel, so a measured width of 120.3
            // becomes 121.
            _width = (int)Math.Ceiling(_textBlock.MeasuredWidth);
            _height = (int)Math.Ceiling(_textBlock.MeasuredHeight);

            // The bounds are anchored at X,Y and sized from the measurement, and then PrepareBound
            // runs on the new corners.
            X1 = X;
            Y1 = Y;
            X2 = X1 + _width;
            Y2 = Y1 + _height;
            PrepareBound();
        }

        public override void Paint(SKCanvas canvas)
        {
            DrawBorderAndBackground(canvas);
            _textBlock.Paint(canvas);
            // The size passed to the marks comes from the bounds set in Resize.
            DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1);
        }

        private void DrawBorderAndBackground(SKCanvas canvas)
        {
            if (BgColor != 0 || BorderColor != 0)
            {
                using (SKPaint paint = new SKPaint())
                {

                    if (BgColor != 0)
                    {
                        paint.Color = BgColor;
                        paint.IsStroke = false;
                        // Both rectangles span the local frame from (0,0) to the box size. The
                        // border is drawn after the fill so that it stays on top.
                        canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                    }
                    if (BorderColor != 0)
                    {
                        paint.Color = BorderColor;
                        paint.IsStroke = true;
                        canvas.DrawRect(new SKRect(0, 0, X2 - X1, Y2 - Y1), paint);
                    }
                }
            }
        }
    }
}
