/*
 * Defines a rectangular signboard whose background, text color and text follow the device state.
 * Paint resolves that state once from TmReference, Bindings and DefaultState. It then fills and
 * outlines the box from the origin to (X2-X1, Y2-Y1) and writes the state text centered in it.
 * Finally it overlays the manual-set and operative-lock marks at the lower-right corner.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Board : Element, IDeviceElement
    {
        public override int Width => 0;
        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled { get { return false; } }

        public byte DefaultState { get; set; }

        public SKColor ColorTextOn { get; set; }
        public SKColor ColorTextOff { get; set; }
        public SKColor ColorBgOn { get; set; }
        public SKColor ColorBgOff { get; set; }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public float FontSize { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            DeviceStatus status = new DeviceStatus(TmReference, Bindings, DefaultState, false);
            using (SKPaint paint = new SKPaint())
            {
                SKColor colorText;
                SKColor colorBg;
                string text;
                // Unreliable takes precedence over on and off. It shows a black '?' on the
                // unreliable color instead of the configured texts and colors.
                if (status.IsUnreliable)
                {
                    colorText = SKColors.Black;
                    colorBg = Draw.ColorUnreliable;
                    text = "?";
                }
                else if (status.IsOn)
                {
                    colorText = ColorTextOn;
                    colorBg = ColorBgOn;
                    text = TextOn;
                }
                else
                {
                    colorText = ColorTextOff;
                    colorBg = ColorBgOff;
                    text = TextOff;
                }
                // The paint starts in fill style, so the first rectangle fills the background. The
                // second rectangle, stroked in black, draws the border over it.
                paint.Color = colorBg;
                canvas.DrawRect(0, 0, X2 - X1, Y2 - Y1, paint);
                paint.Color = SKColors.Black;
                paint.IsStroke = true;
                canvas.DrawRect(0, 0, X2 - X1, Y2 - Y1, paint);
                paint.Color = colorText;
                paint.IsStroke = false;
                paint.TextSize = Util.FontPtToPx(FontSize);
                paint.IsAntialias = true;
                paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                paint.TextAlign = SKTextAlign.Center;
                // The baseline sits half of FontSize below the box center so the text looks
                // roughly centered. For example, a box 20 units high with FontSize 10 puts the
                // baseline at y=15.
                canvas.DrawText(text, (X2 - X1) / 2, (Y2 - Y1 + FontSize) / 2, paint);

                // Both marks are drawn at the same corner, so they overlap when both states hold.
                if (status.IsManuallySet)
                {
                    Draw.DrawManuallySetMark(canvas, X2 - X1, Y2 - Y1, this);
                }

                if (status.IsOperLocked)
                {
                    Draw.DrawOperLockMark(canvas, X2 - X1, Y2 - Y1, this);
                }
            }
        }
    }
}
