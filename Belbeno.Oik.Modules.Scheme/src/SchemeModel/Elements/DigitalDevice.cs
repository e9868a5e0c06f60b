/*
 * Shows a telemetry value as right-aligned text, optionally followed by a unit, inside the
 * rectangle X1..X2, Y1..Y2, with an optional background, border and flow-direction arrow.
 * UpdateText takes the text from the main analog signal, or from the main accumulator when there
 * is no analog signal, and updates the color from the same source. Resize turns the texts into
 * SKTextBlob objects and measures them. Paint only draws these cached blobs and widths, so Resize
 * must run after the text or font size changes and before Paint. Width and Height are zero, so the
 * extent comes from the coordinates.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using System;
using static Belbeno.Oik.Modules.Scheme.SchemeModel.Modus;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class DigitalDevice : AnalogElement
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public SKColor UnitColor { get; set; }

    public sbyte Precision { get; set; }

    public string Format { get; set; }

    public string Unit { get; set; } = "";

    public float FontSize { get; set; }

    /// <summary>
    /// When this is not None, a negative analog value is shown without its sign and the arrow is
    /// reversed instead.
    /// </summary>
    public FlowDirection FlowDirection { get; set; }

    public SKColor FlowColor { get; set; }

    public override void UpdateText()
    {
        if (MainTmAnalog != null)
        {
            // Example: a value of -12.5 with FlowDirection Up shows text built from 12.5, and
            // DrawFlowDirectionArrow points down. An empty Format falls back to Precision in every
            // branch.
            if (FlowDirection != FlowDirection.None && MainTmAnalog.Value < 0)
            {
                UpdateTextIfChanged(string.IsNullOrEmpty(Format) ? MainTmAnalog.FakeValueString(Math.Abs(MainTmAnalog.Value), Precision) :
                    MainTmAnalog.FakeValueStringWithFormat(Math.Abs(MainTmAnalog.Value), Format));
            }
            else
            {
                UpdateTextIfChanged(string.IsNullOrEmpty(Format) ? MainTmAnalog.ValueStringWithPrecision(Precision) : MainTmAnalog.ValueStringWithFormat(Format));
            }
            UpdateColorBasedOnAnalog();
        }
        else if (MainTmAccum != null)
        {
            UpdateTextIfChanged(string.IsNullOrEmpty(Format) ? MainTmAccum.ValueStringWithPrecision(Precision) :
                MainTmAccum.ValueStringWithFormat(Format));
            UpdateColorBasedOnAccum();
        }
    }

    /// <summary>
    /// These are cached by Resize for Paint. The unit blob is created only while it is null, so it
    /// is built on the first Resize that has a non-empty Unit and is reused after that.
    /// </summary>
    private SKTextBlob _unitTextBlob;
    private float _unitTextWidth;

    private SKTextBlob _mainTextBlob;
    private float _mainTextWidth;

    public override void Resize()
    {
        using var paint = new SKPaint();
        paint.TextSize = Util.FontPtToPx(FontSize);
        paint.IsAntialias = true;

        if (!string.IsNullOrEmpty(MainText))
        {
            // Bold follows the scheme setting and falls back to regular when Scene or its settings
            // are null. The unit text below always uses regular.
            paint.Typeface = FontUtil.GetTypeface(Scene?.SchemeSettings?.UseSchemeBoldValues ?? false);
            _mainTextBlob = SKTextBlob.Create(MainText, new SKFont(paint.Typeface, paint.TextSize));
            _mainTextWidth = paint.MeasureText(MainText);
        }

        if (!string.IsNullOrEmpty(Unit) && _unitTextBlob == null)
        {
            paint.Typeface = FontUtil.GetTypeface(false);
            _unitTextBlob = SKTextBlob.Create(Unit, new SKFont(paint.Typeface, paint.TextSize));
            _unitTextWidth = paint.MeasureText(Unit);
        }
    }

    public override void Paint(SKCanvas canvas)
    {
        DrawBorderAndBackground(canvas);

        using var paint = new SKPaint();
        paint.TextSize = Util.FontPtToPx(FontSize);
        paint.IsAntialias = true;

        // This is the text baseline: the element height plus FontSize, halved. For example, a
        // height of 20 and a FontSize of 10 give 15.
        var pY = (Y2 - Y1 + FontSize) / 2f;
        // Text is laid out leftward from the right edge, unit first, each followed by a 5-unit
        // gap. Example: a width of 100, a unit width of 20 and a value width of 40 put the unit at
        // x 75 and the value at x 30.
        float pX = X2 - X1;

        if (!string.IsNullOrEmpty(Unit))
        {
            pX -= _unitTextWidth + 5;

            // An empty UnitColor means it is unset, so the unit takes the element Color.
            paint.Color = UnitColor != SKColors.Empty ? UnitColor : Color;
            canvas.DrawText(_unitTextBlob, pX, pY, paint);
        }

        if (!string.IsNullOrEmpty(MainText))
        {
            pX -= _mainTextWidth + 5;
            paint.Color = Color;
            canvas.DrawText(_mainTextBlob, pX, pY, paint);
        }

        DrawFlowDirectionArrow(canvas);
        DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1);
    }

    private void DrawBorderAndBackground(SKCanvas canvas)
    {
        // SKColors.Empty marks a color as unset. The background is filled before the border is
        // stroked, so the border stays on top.
        if (BgColor != SKColors.Empty || BorderColor != SKColors.Empty)
        {
            using var paint = new SKPaint();
            if (BgColor != SKColors.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;
                Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
            }
            if (BorderColor != SKColors.Empty)
            {
                paint.Color = BorderColor;
                paint.IsStroke = true;
                Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }

    private void DrawFlowDirectionArrow(SKCanvas canvas)
    {
        // Elements that only have an accumulator get no arrow.
        if (MainTmAnalog == null || FlowDirection == FlowDirection.None)
        {
            return;
        }

        // The arrow is 10 units long near the left edge (x 5 to 15) and is centred on half the
        // element height.
        var halfYSize = (Y2 - Y1) / 2f;

        void DrawFlowDirectionUp(SKPaint paint)
        {
            canvas.DrawLine(10, halfYSize + 5, 10, halfYSize - 5, paint);
            Draw.DrawArrow(canvas, 10, halfYSize + 5, 10, halfYSize - 5, 6, false, paint);
        }

        void DrawFlowDirectionDown(SKPaint paint)
        {
            canvas.DrawLine(10, halfYSize - 5, 10, halfYSize + 5, paint);
            Draw.DrawArrow(canvas, 10, halfYSize - 5, 10, halfYSize + 5, 6, false, paint);
        }

        void DrawFlowDirectionLeft(SKPaint paint)
        {
            canvas.DrawLine(15, halfYSize, 5, halfYSize, paint);
            Draw.DrawArrow(canvas, 15, halfYSize, 5, halfYSize, 6, false, paint);
        }

        void DrawFlowDirectionRight(SKPaint paint)
        {
            canvas.DrawLine(5, halfYSize, 15, halfYSize, paint);
            Draw.DrawArrow(canvas, 5, halfYSize, 15, halfYSize, 6, false, paint);
        }

        using var paint = new SKPaint();
        paint.Color = FlowColor;
        paint.IsStroke = true;

        // Negative values reverse the configured direction, matching the unsigned text from
        // UpdateText. Any other direction value draws nothing.
        switch (FlowDirection)
        {
            default: return;
            case FlowDirection.Up:
                if (MainTmAnalog.Value >= 0)
                {
                    DrawFlowDirectionUp(paint);
                }
                else if (MainTmAnalog.Value < 0)
                {
                    DrawFlowDirectionDown(paint);
                }
                break;
            case FlowDirection.Down:
                if (MainTmAnalog.Value >= 0)
                {
                    DrawFlowDirectionDown(paint);
                }
                else if (MainTmAnalog.Value < 0)
                {
                    DrawFlowDirectionUp(paint);
                }
                break;
            case FlowDirection.Left:
                if (MainTmAnalog.Value >= 0)
                {
                    DrawFlowDirectionLeft(paint);
                }
                else if (MainTmAnalog.Value < 0)
                {
                    DrawFlowDirectionRight(paint);
                }
                break;
            case FlowDirection.Right:
                if (MainTmAnalog.Value >= 0)
                {
                    DrawFlowDirectionRight(paint);
                }
                else if (MainTmAnalog.Value < 0)
                {
                    DrawFlowDirectionLeft(paint);
                }
                break;
        }
    }
}
