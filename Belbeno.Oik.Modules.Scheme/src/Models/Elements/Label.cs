/*
 * Shows one line of text, optionally with a background fill and a border, and can take its text
 * and colour from an analog telemetry value. UpdateText copies the value string, picks a colour by
 * alarm precedence, then calls Resize. Resize measures the text with the same font settings Paint
 * uses, stores the bounds in _textBound, and rebuilds the X1..Y2 box from X and Y. Paint reads
 * _textBound to place the baseline, so Resize has to run after any change to MainText for the
 * drawing and the box to agree.
 */
using SkiaSharp;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Однострочный текст
    /// </summary>
    public class Label : Element, IResizableElement, IAnalogElement
    {
        #region Vars

        /// <summary>
        /// Written by Resize and read by Paint. Until Resize runs it is an empty rectangle, so the
        /// baseline falls at y 0.
        /// </summary>
        private SKRect _textBound;

        /// <summary>
        /// Added above and below the measured text, so the box grows 4 units in height.
        /// </summary>
        private const float VertPadding = 2;

        #endregion

        #region Properties
        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Текст
        /// </summary>
        public string MainText { get; set; }

        #endregion

        #region Public methods

        public void UpdateText()
        {
            // Any reference that is not a TmAnalog, including null, makes UpdateText return with
            // the text and colour unchanged.
            var tmAnalog = this.TmReference as TmAnalog;

            if (tmAnalog == null)
                return;

            MainText = tmAnalog.ValueWithUnitString;
            // Resetting to the default first clears an alarm colour once the alarm condition is
            // gone.
            Color = ColorDefault;

            // Precedence: unreliable beats alarm level 4, and level 4 beats level 3. Any other
            // value keeps the default colour.
            if (tmAnalog.IsUnreliable)
                Color = Draw.ColorMeasurementUnreliable;
            else if (tmAnalog.IsAlarmLevel4)
                Color = Draw.ColorMeasurementAlarm4;
            else if (tmAnalog.IsAlarmLevel3)
                Color = Draw.ColorMeasurementAlarm3;

            // The new value string can have a different length, so the box is measured again.
            Resize();
        }

        public void Resize()
        {
            using (SKPaint paint = new SKPaint())
            {
                
                // These font settings must match the ones in Paint; otherwise the measured box
                // would not fit the drawn text.
                paint.TextSize = Util.FontPtToPx(8);
                paint.IsAntialias = true;

                // шрифт:
                paint.Typeface =
                    SKTypeface.FromFamilyName(
                        Modus.DefaultFontFamily,
                        SKFontStyleWeight.Medium, // Жирность шрифта 500 - medium
                        SKFontStyleWidth.Normal, // Ширина шрифта 5 - normal
                        SKFontStyleSlant.Upright); // Наклон

                // The bounds are relative to the baseline, so Top is negative for glyphs that rise
                // above it.
                paint.MeasureText(MainText, ref _textBound);
                // Example: measured bounds from -8 to 2 become -10 to 4, a height of 14.
                _textBound.Inflate(0, VertPadding);
                // The box is anchored at X, Y and sized from the padded bounds.
                X1 = X;
                Y1 = Y;
                X2 = X1 + _textBound.Width;
                Y2 = Y1 + _textBound.Height;
                PrepareBound(); // выделенная область для изменения размеров
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            // A colour value of 0 counts as unset. When both colours are 0, no paint is created
            // for the frame.
            if (BgColor != 0 || BorderColor != 0)
            {
                using (SKPaint paint = new SKPaint())
                {
                    if (BgColor != 0)
                    {
                        paint.Color = BgColor;
                        paint.IsStroke = false;
                        // The fill is drawn before the border, so the border stays visible over
                        // it.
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

            using (SKPaint paint = new SKPaint())
            {

                paint.TextSize = Util.FontPtToPx(8);
                paint.IsAntialias = true;

                // шрифт:
                paint.Typeface =
                    SKTypeface.FromFamilyName(
                        Modus.DefaultFontFamily,
                        SKFontStyleWeight.Medium, // Жирность шрифта 500 - medium
                        SKFontStyleWidth.Normal, // Ширина шрифта 5 - normal
                        SKFontStyleSlant.Upright); // Наклон

                paint.Color = Color;
                // Using -Top as the y puts the padded top of the text at 0. For example, Top -10
                // puts the baseline at 10.
                canvas.DrawText(MainText, 0, -_textBound.Top, paint);
            }
        }

        #endregion
    }
}
