/*
 * Shows the current value of the main analogue or accumulator telemetry as a text label sized to
 * that text. UpdateText takes the value with its unit and sets the colour from whichever source
 * exists, preferring the analogue when both are present. Resize measures MainText in the label's
 * font, caches a text blob and sets the bound from X, Y to the padded text size. Paint draws only
 * what the last Resize cached, so a new text appears once Resize has run.
 */
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Label : AnalogElement
{
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;


    public float FontSize { get; set; }

    /// <summary>
    /// This is the measured text box relative to the baseline, so its Top is negative. VertPadding
    /// enlarges it above and below.
    /// </summary>
    private SKRect _textBound = new();
    private SKTextBlob _textBlob;

    private const float VertPadding = 2;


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


    public override void Resize()
    {
        using var paint = new SKPaint();
        paint.TextSize = Util.FontPtToPx(FontSize);
        paint.IsAntialias = true;
        paint.Typeface = FontUtil.GetTypeface(false, false);

        paint.MeasureText(MainText, ref _textBound);
        // Inflate adds 2 above and 2 below. For example, a measured top of -15 and bottom of 4
        // become -17 and 6, a height of 23.
        _textBound.Inflate(0, VertPadding);

        // The blob's origin is the baseline at 0, 0; Paint shifts it down into the box.
        _textBlob = SKTextBlob.Create(MainText, new SKFont(paint.Typeface, paint.TextSize), new SKPoint(0, 0));
        
        X1 = X;
        Y1 = Y;
        // The top-left corner stays at X, Y, while the width and height come from the padded text
        // box.
        X2 = X1 + _textBound.Width;
        Y2 = Y1 + _textBound.Height;

        PrepareBound();
    }


    public override void Paint(SKCanvas canvas)
    {
        DrawBackgroundAndBorder(canvas);

        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsAntialias = true;
            if (_textBlob != null)
                canvas.DrawText(_textBlob, 0, -_textBound.Top, paint);
        }

        DrawAnalogMarks(canvas, X2 - X1, Y2 - Y1);
    }


    /// <summary>
    /// Fills and frames the rectangle from 0, 0 to the bound's width and height. SKColor.Empty
    /// leaves out either part. The fill comes before the border so it does not cover the border.
    /// </summary>
    private void DrawBackgroundAndBorder(SKCanvas canvas)
    {
        if (BgColor != SKColor.Empty || BorderColor != SKColor.Empty)
        {
            using (var paint = new SKPaint())
            {
                if (BgColor != SKColor.Empty)
                {
                    paint.Color = BgColor;
                    paint.IsStroke = false;
                    Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
                }

                if (BorderColor != SKColor.Empty)
                {
                    paint.Color = BorderColor;
                    paint.IsStroke = true;
                    Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
                }
            }
        }
    }
}
