/*
 * Draws a rectangular board spanning X1,Y1 to X2,Y2 whose text and colours follow the device
 * state: unreliable shows "?" over a grey backdrop, while on and off use their own text, text
 * colour and background. A background equal to Empty skips the gradient, the inner fill and both
 * frames, leaving only the text. Device marks are drawn after the text so they stay visible.
 */
#region References

using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

#endregion

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Board : Element, IDeviceElement
{
    /// <summary>
    /// The fixed size is zero; the drawn area is X2 - X1 by Y2 - Y1 instead.
    /// </summary>
    public override int Width => default;

    public override int Height => default;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Overrides of Element

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus =
            new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, default);
        using var paint = new SKPaint();
        using var paintBg = new SKPaint();
        SKColor colorText, colorBg;
        string text;
        // The unreliable state always paints the grey backdrop; the frame further down still
        // depends on the unreliable colour not being Empty.
        if (deviceStatus.IsUnreliable)
        {
            colorText = SKColors.Black;
            colorBg = Draw.ColorUnreliable;
            text = "?";
            paintBg.Color = new SKColor(192, 192, 192);
            Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paintBg);
        }
        else if (deviceStatus.IsOn)
        {
            colorText = ColorTextOn;
            colorBg = ColorBgOn;
            text = TextOn;
            if (colorBg != SKColors.Empty)
            {
                // The on gradient runs dark to light along the diagonal and the off gradient light
                // to dark, so the two states differ even when their colours match.
                paintBg.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(X2 - X1, Y2 - Y1),
                    new SKColor[] { new(153, 153, 153), new(210, 210, 210) }, new[] { 0f, 1 }, SKShaderTileMode.Repeat);
                Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paintBg);
            }
        }
        else
        {
            colorText = ColorTextOff;
            colorBg = ColorBgOff;
            text = TextOff;
            if (colorBg != SKColors.Empty)
            {
                paintBg.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(X2 - X1, Y2 - Y1),
                    new SKColor[] { new(210, 210, 210), new(153, 153, 153) }, new[] { 0f, 1 }, SKShaderTileMode.Repeat);
                Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paintBg);
            }
        }

        if (colorBg != SKColors.Empty)
        {
            paint.Color = colorBg;
            // The inner fill is inset by 2 on every side, leaving a 2-unit band of the backdrop
            // visible around it.
            Draw.DrawRectWithCoords(canvas, 2, 2, X2 - X1 - 2, Y2 - Y1 - 2, paint);
            paint.Color = Draw.ColorDefaultBorder;
            paint.IsStroke = true;
            Draw.DrawRectWithCoords(canvas, 0, 0, X2 - X1, Y2 - Y1, paint);
            paint.Color = new SKColor(128, 128, 128);
            Draw.DrawRectWithCoords(canvas, 2, 2, X2 - X1 - 2, Y2 - Y1 - 2, paint);
        }

        paint.Color = colorText;
        paint.IsStroke = default;
        paint.TextSize = Util.FontPtToPx(FontSize);
        paint.IsAntialias = true;
        paint.Typeface = FontUtil.GetTypeface();
        paint.TextAlign = SKTextAlign.Center;
        // The baseline sits at (height + FontSize) / 2: a height of 40 and FontSize 12 give 26,
        // six units below the middle, so the letters straddle the centre line.
        canvas.DrawText(text, (X2 - X1) / 2, (Y2 - Y1 + FontSize) / 2, paint);
        DrawDeviceMarks(canvas, deviceStatus, X2 - X1, Y2 - Y1, X2 - X1, 0);
    }

    #endregion

    #region Implementation of ILabeledElement

    /// <summary>
    /// Empty defaults keep DrawText from receiving null when a text is never assigned.
    /// </summary>
    public string TextOn { get; set; } = string.Empty;

    public string TextOff { get; set; } = string.Empty;

    #endregion

    #region Implementation of IDeviceElement

    public byte DefaultState { get; set; }

    #endregion

    #region Implementation of IColoredTextElement

    public SKColor ColorTextOn { get; set; }

    public SKColor ColorTextOff { get; set; }

    #endregion

    #region Implementation of IBackgroundElement

    public SKColor ColorBgOn { get; set; }

    public SKColor ColorBgOff { get; set; }

    #endregion

    #region Implementation of IFontElement

    public float FontSize { get; set; }

    #endregion
}
