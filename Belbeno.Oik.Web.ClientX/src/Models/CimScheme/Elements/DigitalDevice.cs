/*
 * Shows a telemetry value as text, right-aligned in the box between X1..X2 and Y1..Y2, with an
 * optional unit, background, border and flow-direction arrow. UpdateText formats the main analog
 * value or, failing that, the accumulator value and hands the result to UpdateTextIfChanged.
 * Resize turns MainText and Unit into cached text blobs and widths. Paint draws only from those
 * caches, so Resize must have run for the current text before Paint. The arrow flips with the sign
 * of the analog value.
 */
using System;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DigitalDevice : AnalogElement
    {
        /// <summary>
        /// Empty by default, which leaves out both the unit text and the space reserved for it in
        /// Paint.
        /// </summary>
        public string Unit { get; set; } = "";
        public SKColor UnitColor { get; set; }
        /// <summary>
        /// Digit count passed to the precision-based formatters. It is used only when Format is
        /// null or empty.
        /// </summary>
        public sbyte Precision { get; set; }
        /// <summary>
        /// When set, Format takes precedence over Precision for both analog and accumulator values.
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// Given in points. It is converted with Util.FontPtToPx for the text size, but used
        /// unconverted in the baseline calculation in Paint.
        /// </summary>
        public float FontSize { get; set; }
        public Draw.FlowDirection FlowDirection { get; set; }
        public SKColor FlowColor { get; set; }


        #region Overrides
        /// <summary>
        /// Size is zero because the box comes from X1..X2 and Y1..Y2, which Paint uses directly.
        /// </summary>
        public override int Width => 0;
        public override int Height => 0;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void UpdateText()
        {
            // An analog value takes precedence: when MainTmAnalog is set, the accumulator is never
            // read.
            if (MainTmAnalog != null)
            {
                // With a flow direction above zero and a negative value, the text shows the
                // absolute value through the Fake* formatters, while DrawFlowDirectionArrow
                // reverses the arrow for negatives. For example, -12.5 with direction Up shows
                // 12.5 under a downward arrow.
                if (FlowDirection > 0 && MainTmAnalog.Value < 0)
                {
                    UpdateTextIfChanged(
                        string.IsNullOrEmpty(Format)
                            ? MainTmAnalog.FakeValueString(
                                Math.Abs(MainTmAnalog.Value),
                                Precision
                            )
                            : MainTmAnalog.FakeValueStringWithFormat(
                                Math.Abs(MainTmAnalog.Value),
                                Format
                            )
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
                // The color is refreshed from the analog after the text on every call, whether or
                // not the text changed.
                UpdateColorBasedOnAnalog();
                return;
            }
            // With neither telemetry source set, the text and color are left as they were.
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
        /// These fields are filled by Resize and drawn by Paint. Each width comes from MeasureText
        /// with the same typeface and size as its blob.
        /// </summary>
        private SKTextBlob _unitTextBlob;
        private float _unitTextWidth;

        private SKTextBlob _mainTextBlob;
        private float _mainTextWidth;

        public override void Resize()
        {
            using (
                var pen = new SKPaint()
            )
            {
                // Both blobs share this pixel size. The main text's typeface depends on
                // UseSchemeBoldValues, while the unit always passes false for both typeface
                // arguments.
                pen.TextSize = Util.FontPtToPx(
                    FontSize
                );
                pen.IsAntialias = true;
                // With empty MainText, the previous main blob and width are kept, and Paint skips
                // the main text anyway.
                if (
                    !string.IsNullOrEmpty(MainText)
                )
                {
                    pen.Typeface = Belbeno.Oik.Web.ClientX.Util.FontUtil.GetTypeface(
                        Scene.SchemeSettings.UseSchemeBoldValues,
                        false
                    );
                    _mainTextBlob = SKTextBlob.Create(
                        MainText,
                        new SKFont(
                            pen.Typeface,
                            pen.TextSize,
                            scaleX: 1,
                            skewX: 0
                        )
                    );
                    _mainTextWidth = pen.MeasureText(
                        MainText
                    );

                }
                // The unit blob is built only once, on the first Resize with a non-empty Unit.
                // Later calls reuse it as it is.
                if (
                    !string.IsNullOrEmpty(
                        Unit
                    )
                    && (
                        _unitTextBlob == null
                    )
                )
                {
                    pen.Typeface = Belbeno.Oik.Web.ClientX.Util.FontUtil.GetTypeface(
                        false,
                        false
                    );
                    _unitTextBlob = SKTextBlob.Create(
                        Unit,
                        new SKFont(
                            pen.Typeface,
                            pen.TextSize,
                            scaleX: 1,
                            skewX: 0
                        )
                    );
                    _unitTextWidth = pen.MeasureText(
                        Unit
                    );
                }
            }
        }
        #endregion


        #region Paint
        public override void Paint(
            SKCanvas canvas
        )
        {

            // The background and border are drawn first, so the text lies over them.
            DrawBorderAndBackground(
                canvas
            );
            using (
                var pen = new SKPaint()
            )
            {
                pen.TextSize = Util.FontPtToPx(
                    FontSize
                );
                pen.IsAntialias = true;
                // The text baseline is half of the box height plus the font size. A box 20 high
                // with FontSize 10 gives 15, which puts the baseline 5 below the box's middle.
                var bottom =
                    (Y2 - Y1 + FontSize) / 2f;
                // right starts at the box's right edge and moves left as each piece is placed,
                // unit first.
                var right =
                    X2 - X1;
                if (
                    !string.IsNullOrEmpty(Unit)
                )
                {
                    // Each piece takes its width plus a 5-unit gap. With box width 100, unit width
                    // 20 and value width 30, the unit is drawn at x 75 and the value at x 40.
                    right -= _unitTextWidth + 5;
                    // A default UnitColor means none was set, so the unit takes the main Color.
                    pen.Color =
                        UnitColor != default
                            ? UnitColor
                            : Color;
                    canvas.DrawText(
                        _unitTextBlob,
                        right,
                        bottom,
                        pen
                    );
                }
                if (
                    !string.IsNullOrEmpty(MainText)
                )
                {
                    right -= _mainTextWidth + 5;
                    pen.Color = Color;
                    canvas.DrawText(
                        _mainTextBlob,
                        right,
                        bottom,
                        pen
                    );
                }
            }
            
            // The arrow and analog marks come after the text, so they are drawn over it.
            DrawFlowDirectionArrow(
                canvas
            );

            DrawAnalogMarks(
                canvas,
                X2 - X1,
                Y2 - Y1
            );
        }

        private void DrawBorderAndBackground(
            SKCanvas canvas
        )
        {
            // Both colors are compared with default, the unset value, so an element with neither
            // gets no paint object and no drawing here.
            if (
                (
                    BgColor != default
                )
                || (
                    BorderColor != default
                )
            )
            {
                using (
                    var pen = new SKPaint()
                )
                {
                    if (
                        BgColor != default
                    )
                    {
                        pen.Color = BgColor;
                        pen.IsStroke = false;
                        // The fill and border share the box from (0, 0) to (X2 - X1, Y2 - Y1),
                        // which places the element's top-left corner at the canvas origin.
                        Draw.DrawRectWithCoords(
                            canvas,
                            0,
                            0,
                            X2 - X1,
                            Y2 - Y1,
                            pen
                        );
                    }
                    if (
                        BorderColor != default
                    )
                    {
                        pen.Color = BorderColor;
                        pen.IsStroke = true;
                        Draw.DrawRectWithCoords(
                            canvas,
                            0,
                            0,
                            X2 - X1,
                            Y2 - Y1,
                            pen
                        );
                    }
                }
            }
        }

        private void DrawFlowDirectionArrow(
                        SKCanvas canvas
                    )
        {
            //стрелку потока отрисовываем только, если прибор задан и
            //и явно рисуется стрелка
            if (
                (
                    MainTmAnalog == null
                )
                || (
                    FlowDirection == Draw.FlowDirection.None
                )
            )
            {
                return;
            }
            // Vertical centre of the box. Every arrow is placed relative to it, in the left margin
            // between x 5 and 15.
            var middle = (Y2 - Y1) / 2f;
            // Up draws from middle + 5 to middle - 5, toward smaller y, which is upward on the
            // canvas; Down uses the same points in reverse.
            void DrawFlowDirectionUp(
                SKPaint paint
            )
            {
                canvas.DrawLine(   //10, 5    10, -5
                    10,
                    middle + 5,
                    10,
                    middle - 5,
                    paint
                );
                Draw.DrawArrow(
                    canvas,
                    10,
                    middle + 5,
                    10,
                    middle - 5,
                    6,
                    false,
                    paint
                );
            }
            void DrawFlowDirectionDown(
                SKPaint paint
            )
            {
                canvas.DrawLine(   //10 -5    10 5
                    10,
                    middle - 5,
                    10,
                    middle + 5,
                    paint
                );
                Draw.DrawArrow(
                    canvas,
                    10,
                    middle - 5,
                    10,
                    middle + 5,
                    6,
                    false,
                    paint
                );
            }
            // Left and Right use a horizontal 10-unit segment at the box's middle, drawn toward x
            // 5 or toward x 15.
            void DrawFlowDirectionLeft(
                SKPaint paint
            )
            {
                canvas.DrawLine(   //15, AF_WATTMETER_H / 2   5, AF_WATTMETER_H / 2
                    15,
                    middle,
                    5,
                    middle,
                    paint
                );
                Draw.DrawArrow(
                    canvas,
                    15,
                    middle,
                    5,
                    middle,
                    6,
                    false,
                    paint
                );
            }
            void DrawFlowDirectionRight(
                SKPaint paint
            )
            {
                canvas.DrawLine(
                    5,
                    middle,
                    15,
                    middle,
                    paint
                );
                Draw.DrawArrow(
                    canvas, 5, middle, 15, middle, 6, false, paint
                );
            }
            using (
                var pen = new SKPaint()
            )
            {
                // FlowColor, set apart from the text Color, is the only color the arrow uses.
                pen.Color = FlowColor;
                pen.IsStroke = true;
                // Each direction is drawn as given for values of zero or more and reversed for
                // negatives. For example, Up with -3 draws Down, and Left with -3 draws Right.
                switch (FlowDirection)
                {
                    case Draw.FlowDirection.Up:
                        {
                            if (MainTmAnalog.Value >= 0)
                            {
                                DrawFlowDirectionUp(
                                    pen
                                );
                            }
                            else if (MainTmAnalog.Value < 0)
                            {
                                DrawFlowDirectionDown(
                                    pen
                                );
                            }
                            break;
                        }
                    case Draw.FlowDirection.Down:
                        {
                            if (MainTmAnalog.Value >= 0)
                            {
                                DrawFlowDirectionDown(
                                    pen
                                );
                            }
                            else if (MainTmAnalog.Value < 0)
                            {
                                DrawFlowDirectionUp(
                                    pen
                                );
                            }
                            break;
                        }
                    case Draw.FlowDirection.Left:
                        {
                            if (MainTmAnalog.Value >= 0)
                            {
                                DrawFlowDirectionLeft(
                                    pen
                                );
                            }
                            else if (MainTmAnalog.Value < 0)
                            {
                                DrawFlowDirectionRight(
                                    pen
                                );
                            }
                            break;
                        }
                    case Draw.FlowDirection.Right:
                        {
                            if (MainTmAnalog.Value >= 0)
                            {
                                DrawFlowDirectionRight(
                                    pen
                                );
                            }
                            else if (MainTmAnalog.Value < 0)
                            {
                                DrawFlowDirectionLeft(
                                    pen
                                );
                            }
                            break;
                        }
                   
                }
            }
        }
        #endregion
    }
}
