/*
 * A text caption attached to an Element, placed and drawn with SkiaSharp. PrepareBound turns
 * FontSize, both scale powers, Style and Text into a measured box. It then uses Position and
 * Alignment to put that box beside, above, below or over the element, keeping the result in Bound
 * relative to the element's top-left corner. Paint reads only that stored Bound, so it must follow
 * PrepareBound, and Element with its Bound has to be set before either call. Measuring and drawing
 * both take their typeface from FontUtil.DefaultFontFamily.
 */
using Belbeno.Oik.Web.ClientX.Util;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ElementSubscript
    {
        /// <summary>
        /// Distance kept between the element edge and the caption box, and also the baseline's
        /// height above Bound's bottom when drawing.
        /// </summary>
        public const float Margin = 2f;
        /// <summary>
        /// Extra room above and below the measured text, so a 12-pixel-tall text gets a
        /// 16-pixel-tall Bound.
        /// </summary>
        public const float VerticalPadding = 2f;

        string _text;
        Modus.SubscriptPosition _position;
        Modus.SubscriptAlignment _alignment;
        short _rotateAngle;
        SKColor _color;
        SKColor _bgColor;
        sbyte _scalePower;
        Modus.TextStyles _style;
        float _fontSize;
        Element _element;
        /// <summary>
        /// Element-relative rectangle filled in by PrepareBound; Paint reads it and never
        /// recomputes it, and it stays empty until set.
        /// </summary>
        SKRect _bound;

        public string Text
        {
            get => _text;
            set => _text = value;
        }

        public Modus.SubscriptPosition Position
        {
            get => _position;
            set => _position = value;
        }

        public Modus.SubscriptAlignment Alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

        public short RotateAngle
        {
            get => _rotateAngle;
            set => _rotateAngle = value;
        }

        public SKColor Color
        {
            get => _color;
            set => _color = value;
        }

        public SKColor BgColor
        {
            get => _bgColor;
            set => _bgColor = value;
        }

        public sbyte ScalePower
        {
            get => _scalePower;
            set => _scalePower = value;
        }

        public Modus.TextStyles Style
        {
            get => _style;
            set => _style = value;
        }

        public float FontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public Element Element
        {
            get => _element;
            set => _element = value;
        }

        /// <summary>
        /// A 90 or 270 angle leaves a remainder while 0 or 180 does not; a caption for which this
        /// is true swaps its measured width and height.
        /// </summary>
        bool IsPerpendicular => RotateAngle % 180 != 0;
        public SKRect Bound => _bound;

        public void PrepareBound()
        {
            float width;
            float height;
            float left = 0f;
            float right = 0f;
            float top = 0f;
            float bottom = 0f;

            using (var paint = new SKPaint())
            {
                var fontSize = FontSize;
                fontSize *= Modus.GetScale(ScalePower);
                // The size is FontSize times the factor for the caption's own scale power times
                // the element's, then converted from points to pixels.
                fontSize *= Modus.GetScale(Element.ScalePower);
                paint.TextSize = Util.FontPtToPx(fontSize);
                paint.IsAntialias = true;
                // Only the Bold and Italic bits of Style change the typeface; without Bold the
                // weight is Medium rather than Normal.
                paint.Typeface = SKTypeface.FromFamilyName(FontUtil.DefaultFontFamily, Style.HasFlag(Modus.TextStyles.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, Style.HasFlag(Modus.TextStyles.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                var bounds = new SKRect();
                paint.MeasureText(Text, ref bounds);

                width = bounds.Width;
                height = bounds.Height;
            }

            // After a quarter turn the text's measured width becomes its height on screen, so the
            // two are exchanged before placement.
            if (IsPerpendicular)
            {
                var value = height;
                height = width;
                width = value;
            }

            // On one axis the box sits Margin outside the named edge, and AlongSide decides the
            // other axis; e.g. Bottom for an element 40 pixels high and text 10 high gives top 42
            // and bottom 52.
            switch (Position)
            {
                case Modus.SubscriptPosition.Left:
                    right = -Margin;
                    left = right - width;
                    (top, bottom) = AlongSide(Element.Bound.Height, height);
                    break;
                case Modus.SubscriptPosition.Top:
                    bottom = -Margin;
                    top = bottom - height;
                    (left, right) = AlongSide(Element.Bound.Width, width);
                    break;
                case Modus.SubscriptPosition.Right:
                    left = Element.Bound.Width + Margin;
                    right = left + width;
                    (top, bottom) = AlongSide(Element.Bound.Height, height);
                    break;
                case Modus.SubscriptPosition.Bottom:
                    top = Element.Bound.Height + Margin;
                    bottom = top + height;
                    (left, right) = AlongSide(Element.Bound.Width, width);
                    break;
                case Modus.SubscriptPosition.Center:
                    {
                        // For a 40-wide element and 10-wide text, left is 20 - 5 = 15 and right
                        // 25; Alignment plays no part here.
                        left = (Element.Bound.Width / 2f) - (width / 2f);
                        right = left + width;
                        top = (Element.Bound.Height / 2f) - (height / 2f);
                        bottom = top + height;
                    }
                    break;
                default:
                    // An unhandled Position returns early and keeps whatever _bound held before.
                    return;
            }

            // VerticalPadding widens only top and bottom, so the background extends past the text
            // vertically but not sideways.
            _bound = new SKRect(left, top - VerticalPadding, right, bottom + VerticalPadding);
        }

        /// <summary>
        /// Where a caption of the given size goes along a side of the given length: Left/Right align
        /// it to the side's ends, Center centres it (for a 20-pixel side and 10-pixel text, at 5),
        /// AbsLeft/AbsRight put it past the ends, Margin away.
        /// </summary>
        private (float Start, float End) AlongSide(float side, float size) => Alignment switch
        {
            Modus.SubscriptAlignment.AbsLeft => (-Margin - size, -Margin),
            Modus.SubscriptAlignment.Left => (0, size),
            Modus.SubscriptAlignment.Center => ((side / 2f) - (size / 2f), (side / 2f) - (size / 2f) + size),
            Modus.SubscriptAlignment.Right => (side - size, side),
            Modus.SubscriptAlignment.AbsRight => (side + Margin, side + Margin + size),
            _ => (0f, 0f),
        };

        public void Paint(SKCanvas canvas)
        {
            // Nothing to draw until PrepareBound has stored a bound.
            if (Bound.IsEmpty)
                return;

            // Both checks come before Save, so an early return leaves the canvas state untouched.
            if (Color == SKColor.Empty || string.IsNullOrWhiteSpace(Text))
                return;

            canvas.Save();
            // Shifts to the element's top-left, since Bound is in element coordinates; Restore at
            // the end drops this along with the later transforms.
            canvas.Translate(Element.Bound.Left, Element.Bound.Top);

            using (var paint = new SKPaint())
            {
                // An empty BgColor means no background; otherwise the whole padded Bound is filled
                // before the paint is set up for text.
                if (BgColor != SKColor.Empty)
                {
                    paint.Color = BgColor;
                    canvas.DrawRect(Bound, paint);
                }

                // Built in the same way as in PrepareBound, so the drawn text occupies the box
                // that was measured.
                var fontSize = FontSize;
                fontSize *= Modus.GetScale(ScalePower);
                fontSize *= Modus.GetScale(Element.ScalePower);
                paint.TextSize = Util.FontPtToPx(fontSize);
                paint.IsAntialias = true;
                paint.Typeface = SKTypeface.FromFamilyName(FontUtil.DefaultFontFamily, Style.HasFlag(Modus.TextStyles.Bold) ? SKFontStyleWeight.Bold : SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, Style.HasFlag(Modus.TextStyles.Italic) ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                paint.Color = Color;
                paint.TextAlign = SKTextAlign.Left;

                // Starts from Bound's bottom-left; each handled angle first shifts to a different
                // corner so the turned text stays inside Bound, and any other angle draws as if it
                // were 0.
                canvas.Translate(Bound.Left, Bound.Bottom);
                switch (RotateAngle)
                {
                    case 90:
                        canvas.Translate(0, -Bound.Height);
                        canvas.RotateDegrees(RotateAngle);
                        break;
                    case 180:
                        canvas.Translate(Bound.Width, -Bound.Height);
                        canvas.RotateDegrees(RotateAngle);
                        break;
                    case 270:
                        canvas.Translate(Bound.Width, 0);
                        canvas.RotateDegrees(RotateAngle);
                        break;
                }

                // The baseline sits Margin above the origin point, within the padding below the
                // text.
                canvas.DrawText(Text, 0, -Margin, paint);
            }

            canvas.Restore();
        }
    }
}
