/*
 * Shows an analog or accumulator telemetry value as text, with an optional unit, background,
 * border and flow arrow. UpdateText formats the current value into MainText and updates the
 * colour. Resize turns MainText and Unit into cached text blobs and measures their widths. Paint
 * lays those blobs out right-aligned inside the X1..X2, Y1..Y2 box, so Resize has to run after a
 * text change and before Paint for the new text to appear. When a flow direction is set, a
 * negative value is shown without its sign and the arrow is reversed instead.
 */
using System;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DigitalDevice : AnalogElement
    {
        /// <summary>
        /// Cached blob and measured width for Unit, drawn by Paint.
        /// </summary>
        private SKTextBlob _unitTextBlob;
        private float _unitTextWidth;

        /// <summary>
        /// Cached blob and measured width for MainText, rebuilt on each Resize while MainText is
        /// non-empty.
        /// </summary>
        private SKTextBlob _mainTextBlob;
        private float _mainTextWidth;

        /// <summary>
        /// Width and Height are 0 because the box comes from X1, Y1, X2 and Y2.
        /// </summary>
        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;


        /// <summary>Цвет посторонней единицы измерения</summary>
        public SKColor UnitColor { get; set; }


        /// <summary>
        /// Number of decimals passed to the value formatting methods when Format is empty.
        /// </summary>
        public sbyte Precision { get; set; }
        
        /// <summary>
        /// When non-empty, Format is used instead of Precision, for both analog and accumulator
        /// values.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Defaults to empty, which hides the unit text together with its 5-unit gap.
        /// </summary>
        public string Unit { get; set; } = "";

        /// <summary>
        /// Font size in points. Text size is converted to pixels with Util.FontPtToPx, but the
        /// baseline in Paint uses the raw value.
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>Направление потока (направление стрелки на мнемознаке)</summary>
        public Draw.FlowDirection FlowDirection { get; set; }

        /// <summary>Цвет стрелки направления потока</summary>
        public SKColor FlowColor { get; set; }

        
        /// <summary>
        /// An analog value takes precedence: when MainTmAnalog is set, the accumulator is ignored.
        /// When neither is set, the text and colour are left unchanged.
        /// </summary>
        public override void UpdateText()
        {
            if (MainTmAnalog != null)
            {
                // With an active flow direction, meaning any value above Inactive, a negative
                // value is shown without its sign, and Paint reverses the arrow instead. For
                // example, -12.5 shows as 12.5.
                if (FlowDirection > Draw.FlowDirection.Inactive && MainTmAnalog.Value < 0)
                {
                    UpdateTextIfChanged(
                        string.IsNullOrEmpty(Format)
                            ? MainTmAnalog.FakeValueString(Math.Abs(MainTmAnalog.Value), Precision)
                            : MainTmAnalog.FakeValueStringWithFormat(Math.Abs(MainTmAnalog.Value), Format)
                    );
                }
                else
                {
                    UpdateTextIfChanged(
                        string.IsNullOrEmpty(Format)
                            ? MainTmAnalog.ValueStringWithPrecision(Precision)
                            : MainTmAnalog.ValueStringWithFormat(Format)
                    );
                }

                UpdateColorBasedOnAnalog();
                // The return keeps the accumulator branch from also running.
                return;
            }
            
            if (MainTmAccum != null)
            {
                UpdateTextIfChanged(
                    string.IsNullOrEmpty(Format) 
                        ? MainTmAccum.ValueStringWithPrecision(Precision)
                        : MainTmAccum.ValueStringWithFormat(Format)
                );

                UpdateColorBasedOnAccum();
            }
        }

        /// <summary>
        /// Text size is FontSize converted to pixels. The main text uses the bold typeface when the
        /// scheme's UseSchemeBoldValues setting is on; the unit always uses the regular typeface.
        /// </summary>
        public override void Resize()
        {
            using var paint = new SKPaint();

            paint.TextSize = Util.FontPtToPx(FontSize);
            paint.IsAntialias = true;

            // An empty MainText keeps the previous blob and width.
            if (!string.IsNullOrEmpty(MainText))
            {
                paint.Typeface = FontUtil.GetTypeface(Scene?.SchemeSettings?.UseSchemeBoldValues == true);
                _mainTextBlob = SKTextBlob.Create(MainText, new SKFont(paint.Typeface, paint.TextSize, scaleX: 1.0F, skewX: 0.0F));

                _mainTextWidth = paint.MeasureText(MainText);
            }
            
            // The unit blob is built only on the first call that finds it null; later calls keep
            // it even if Unit changes.
            if (!string.IsNullOrEmpty(Unit) && _unitTextBlob == null)
            {
                paint.Typeface = FontUtil.GetTypeface(false);
                _unitTextBlob = SKTextBlob.Create(Unit, new SKFont(paint.Typeface, paint.TextSize, scaleX: 1.0F, skewX: 0.0F));

                _unitTextWidth = paint.MeasureText(Unit);
            }
        }

        /// <summary>
        /// Layout runs from right to left. Starting from the box width, the unit is placed first
        /// and the value to its left, each with a 5-unit gap. For example, a box 100 wide, a unit
        /// 20 wide and a value 40 wide put the unit at x 75 and the value at x 30.
        /// </summary>
        public override void Paint(SKCanvas canvas)
        {
            DrawBorderAndBackground(canvas);

            using var paint = new SKPaint();
            
            paint.TextSize = Util.FontPtToPx(FontSize);
            paint.IsAntialias = true;

            float right = X2 - X1;
            // The baseline is half of the box height plus the font size; for example, height 20
            // and FontSize 10 give y 15.
            float y = (Y2 - Y1 + FontSize) / 2;

            if (!string.IsNullOrEmpty(Unit))
            {
                right -= _unitTextWidth + 5;
                
                // A UnitColor of 0 falls back to the main Color.
                paint.Color = UnitColor != 0 ? UnitColor : Color;
                canvas.DrawText(_unitTextBlob, right, y, paint);
            }

            if (!string.IsNullOrEmpty(MainText)) 
            {
                right -= _mainTextWidth + 5;
                
                paint.Color = Color;
                canvas.DrawText(_mainTextBlob, right, y, paint);
            }

            // The arrow is drawn after the text, near the left edge between x 5 and 15.
            DrawFlowDirectionArrow(canvas);

            // Метки аналогового телеизмерения
            DrawAnalogMarks(
                canvas,
                X2 - X1, Y2 - Y1
            );
        }

        /// <summary>
        /// The fill and the border both cover the full box, fill first so the border lies on top.
        /// Nothing is drawn when both colours are 0.
        /// </summary>
        private void DrawBorderAndBackground(SKCanvas canvas)
        {
            if (BgColor == 0 && BorderColor == 0)
                return;
            
            using var paint = new SKPaint();
            
            if (BgColor != 0)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;

                Draw.DrawRectWithCoords(
                    canvas,
                    0, 0, X2 - X1, Y2 - Y1,
                    paint
                );
            }
            
            if (BorderColor != 0)
            {
                paint.Color = BorderColor;
                paint.IsStroke = true;

                Draw.DrawRectWithCoords(
                    canvas,
                    0, 0, X2 - X1, Y2 - Y1,
                    paint
                );
            }
        }

        /// <summary>
        /// The arrow follows the sign of the value. A value of zero or above points in
        /// FlowDirection, and a negative value points the opposite way, matching the sign removal
        /// in UpdateText. Each arrow is 10 units long, centred on the middle of the box height, and
        /// drawn in FlowColor.
        /// </summary>
        private void DrawFlowDirectionArrow(SKCanvas canvas)
        {
            if (MainTmAnalog == null || FlowDirection == Draw.FlowDirection.Inactive)
                return;

            using var paint = new SKPaint();

            float middle = (Y2 - Y1) / 2;
            
            paint.Color = FlowColor;
            paint.IsStroke = true;

            switch (FlowDirection)
            {
                case Draw.FlowDirection.Up:
                    if (MainTmAnalog.Value >= 0)
                        DrawFlowDirectionUp(paint);
                    else if (MainTmAnalog.Value < 0)
                        DrawFlowDirectionDown(paint);
                    break;
                
                case Draw.FlowDirection.Down:
                    if (MainTmAnalog.Value >= 0)
                        DrawFlowDirectionDown(paint);
                    else if (MainTmAnalog.Value < 0)
                        DrawFlowDirectionUp(paint);
                    break;
                
                case Draw.FlowDirection.Left:
                    if (MainTmAnalog.Value >= 0)
                        DrawFlowDirectionLeft(paint);
                    else if (MainTmAnalog.Value < 0)
                        DrawFlowDirectionRight(paint);
                    break;
                
                case Draw.FlowDirection.Right:
                    if (MainTmAnalog.Value >= 0)
                        DrawFlowDirectionRight(paint);
                    else if (MainTmAnalog.Value < 0)
                        DrawFlowDirectionLeft(paint);
                    break;
            }
            
            return;

            void DrawFlowDirectionUp(SKPaint paint)
            {
                // Up runs from middle + 5 to middle - 5, because y grows downward on the canvas.
                canvas.DrawLine(10, middle + 5, 10, middle - 5, paint);
                Draw.DrawArrow(canvas, 10, middle + 5, 10, middle - 5, 3 * 2, false, paint);
            }

            void DrawFlowDirectionDown(SKPaint paint)
            {
                canvas.DrawLine(10, middle - 5, 10, middle + 5, paint);
                Draw.DrawArrow(canvas, 10, middle - 5, 10, middle + 5, 3 * 2, false, paint);
            }

            void DrawFlowDirectionLeft(SKPaint paint)
            {
                // Left runs from x 15 to x 5, and Right runs the reverse way.
                canvas.DrawLine(15, middle, 5, middle, paint);
                Draw.DrawArrow(canvas, 15, middle, 5, middle, 3 * 2, false, paint);
            }

            void DrawFlowDirectionRight(SKPaint paint)
            {
                canvas.DrawLine(5, middle, 15, middle, paint);
                Draw.DrawArrow(canvas, 5, middle, 15, middle, 3 * 2, false, paint);
            }
        }
    }
}
