// The CIM scheme's Board, written from its port in the web client (005, Models/CimScheme/Elements/Board.cs).
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

/// <summary>
/// Табло.
/// </summary>
public class Board : Element, IDeviceElement
{
    /// <summary>
    /// Width and Height are 0 because the board's size comes from its corners. Paint works in a
    /// frame at 0,0 that is X2 - X1 wide and Y2 - Y1 high.
    /// </summary>
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    /// <inheritdoc/>
    public bool IsOnByDefault { get; set; }

    /// <summary>
    /// Цвет текста, если сигнал включен.
    /// </summary>
    public SKColor ColorTextOn { get; set; }

    /// <summary>
    /// Цвет текста, если сигнал выключен.
    /// </summary>
    public SKColor ColorTextOff { get; set; }

    /// <summary>
    /// Цвет фона, если сигнал включен.
    /// </summary>
    public SKColor ColorBgOn { get; set; }

    /// <summary>
    /// Цвет фона, если сигнал выключен.
    /// </summary>
    public SKColor ColorBgOff { get; set; }

    /// <summary>
    /// Текст, если сигнал включен.
    /// </summary>
    public string TextOn { get; set; } = string.Empty;

    /// <summary>
    /// Текст, если сигнал выключен.
    /// </summary>
    public string TextOff { get; set; } = string.Empty;

    /// <summary>
    /// Размер шрифта, пт.
    /// </summary>
    public float FontSize { get; set; }

    #region Public functions

    /// <inheritdoc/>
    public override void Paint(SKCanvas canvas)
    {
        // The status is rebuilt from the element's main status, bindings and IsOnByDefault on
        // every paint. Its IsUnreliable and IsOn choose the colours and text below.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
        using var paint = new SKPaint();
        using var paintMark = new SKPaint();
        SKColor fontColor;
        SKColor bgColor;
        string text;
        // An unreliable status shows a black "?" over a flat grey base, whatever the on and off
        // colours and texts are.
        if (status.IsUnreliable) // недостоверность?
        {
            fontColor = SKColors.Black;
            bgColor = Draw.ColorUnreliable;
            text = "?";
            paintMark.Color = new SKColor(192, 192, 192);
            Draw.DrawRectWithCoords(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paintMark);
        }
        else if (status.IsOn)
        {
            fontColor = ColorTextOn;
            bgColor = ColorBgOn;
            text = TextOn;
            // A background that is set gets a grey diagonal gradient base, dark to light when on
            // and light to dark when off. An Empty background draws no base and no frame, only the
            // text.
            if (bgColor != SKColors.Empty)
            {
                paintMark.Shader = SKShader.CreateLinearGradient(new SKPoint(0f, 0f), new SKPoint(X2 - X1, Y2 - Y1), new SKColor[2]
                {
                        new(153,153,153),
                        new(210,210,210)
                }, new float[2]
                {
                        0f,
                        1f
                }, SKShaderTileMode.Repeat);
                Draw.DrawRectWithCoords(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paintMark);
            }
        }
        else
        {
            fontColor = ColorTextOff;
            bgColor = ColorBgOff;
            text = TextOff;
            if (bgColor != SKColors.Empty)
            {
                paintMark.Shader = SKShader.CreateLinearGradient(new SKPoint(0f, 0f), new SKPoint(X2 - X1, Y2 - Y1), new SKColor[2]
                {
                        new(210,210,210),
                        new(153,153,153)
                }, new float[2]
                {
                        0f,
                        1f
                }, SKShaderTileMode.Repeat);
                Draw.DrawRectWithCoords(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paintMark);
            }
        }

        // The frame is drawn only when the chosen background is not Empty, and in the unreliable
        // case that colour is the unreliable one. The area inset by 2 is filled with it, the outer
        // edge is stroked in the default border colour, and the inset edge in mid grey.
        if (bgColor != SKColors.Empty)
        {
            paint.Color = bgColor;
            Draw.DrawRectWithCoords(canvas, 2f, 2f, X2 - X1 - 2f, Y2 - Y1 - 2f, paint);
            paint.Color = Draw.ColorDefaultBorder;
            paint.IsStroke = true;
            Draw.DrawRectWithCoords(canvas, 0f, 0f, X2 - X1, Y2 - Y1, paint);
            paint.Color = new SKColor(128, 128, 128);
            Draw.DrawRectWithCoords(canvas, 2f, 2f, X2 - X1 - 2f, Y2 - Y1 - 2f, paint);
        }

        paint.Color = fontColor;
        paint.IsStroke = false;
        // FontSize is in points and is converted to pixels for drawing, but the baseline uses the
        // point value. A 40-high board with FontSize 12 gets its baseline at (40 + 12) / 2 = 26.
        // The Center alignment places the text at half the width.
        paint.TextSize = Util.FontPtToPx(FontSize);
        paint.IsAntialias = true;
        paint.Typeface = FontUtil.GetTypeface(false, false);
        paint.TextAlign = SKTextAlign.Center;
        canvas.DrawText(text, (X2 - X1) / 2f, ((Y2 - Y1) + FontSize) / 2f, paint);
        // The device marks are drawn last, over the text and the frame, at positions taken from
        // the board's width and height.
        DrawDeviceMarks(canvas, status, X2 - X1, Y2 - Y1, X2 - X1, 0f);
    }

    #endregion
}
