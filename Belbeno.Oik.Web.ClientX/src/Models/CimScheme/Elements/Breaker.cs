/*
 * Draws a circuit breaker in a style read from the scene's scheme settings. Paint looks up the
 * style and passes it to PaintCertainStyle, which builds the device status once and dispatches to
 * a square, circle, diamond, knife or filled-knife painter. The dispatch supplies the on and off
 * fill colors each style uses. Every painter checks the states in the same order: unreliable
 * first, then malfunction, then on or off. Each painter finishes with DrawDeviceMarks sized to the
 * 16 by 16 box.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using SkiaSharp.Views.Blazor;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Изображение "выключатель".
/// </summary>
public class Breaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    /// <inheritdoc/>
    public bool IsOnByDefault { get; set; }

    /// <summary>
    /// Pure green and pure red are the fixed fill colors used by the colored square styles and by
    /// the Raldeza style.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);

    private static readonly SKColor ColorRed = new(255, 0, 0);

    #region Public functions

    /// <inheritdoc />
    public override void Paint(SKCanvas canvas)
    {
        // The style always comes from the scene settings; callers can also invoke
        // PaintCertainStyle directly with another style.
        PaintCertainStyle(canvas, DetectStyle());
    }

    /// <summary>
    /// Отрисовать в определённом стиле.
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="style">Стиль.</param>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeBreakerStyle style)
    {
        // The status is built once here and passed to whichever painter runs.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
        switch (style)
        {
            case SettingsSchemeBreakerStyle.Diamond:
                // The off fill is SKColor.Empty here, so off is left unfilled in effect and on is
                // filled with the element color.
                PaintDiamond(canvas, status, SKColor.Empty, Color);
                break;

            case SettingsSchemeBreakerStyle.SquareRedGreen:
                // RedGreen passes red as the off color and green as the on color; GreenRed below
                // swaps the two.
                PaintSquare(canvas, status, ColorRed, ColorGreen);
                break;

            case SettingsSchemeBreakerStyle.SquareGreenRed:
                PaintSquare(canvas, status, ColorGreen, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.Circle:
                PaintCircle(canvas, status, SKColor.Empty, Color);
                break;

            case SettingsSchemeBreakerStyle.SquareTransparentRed:
                // The transparent-red styles leave off unfilled and fill on with red.
                PaintSquare(canvas, status, SKColor.Empty, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.CircleTransparentRed:
                PaintCircle(canvas, status, SKColor.Empty, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.DiamondTransparentRed:
                PaintDiamond(canvas, status, SKColor.Empty, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.Knife:
                // The Knife and Raldeza painters take no colors; Raldeza picks red and green
                // inside its painter.
                PaintKnife(canvas, status);
                break;

            case SettingsSchemeBreakerStyle.Raldeza:
                PaintRaldeza(canvas, status);
                break;

            default:
                // Any other style value falls back to a square filled with the element color when
                // on.
                PaintSquare(canvas, status, SKColor.Empty, Color);
                break;
        }
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Закрасить выключатель квадратом.
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="deviceStatus">Состояние ТМ.</param>
    /// <param name="bgColorOff">Цвет фона, если выкл.</param>
    /// <param name="bgColorOn">Цвет фона, если вкл.</param>
    private void PaintSquare(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        // One paint serves both the fill and the outline and is reconfigured between uses.
        using var paint = new SKPaint();

        // The local function shares the paint, so the color and style set just before each call
        // decide how the square is drawn.
        void DrawOutline()
        {
            Draw.DrawSquareInCenter(canvas, 8f, paint);
        }

        // The unreliable and malfunction marks replace the state fill, but the outline and device
        // marks are still drawn after them. The failure-mark arguments are the box corners at plus
        // and minus 8.
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 8f);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            // An Empty color means no fill for that state, so only the outline below shows.
            if (bgColorOn != SKColor.Empty)
            {
                paint.Color = bgColorOn;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
        }
        else
        {
            if (bgColorOff != SKColor.Empty)
            {
                paint.Color = bgColorOff;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
        }

        // The outline is drawn on every path, after the fill and any mark, in the element color
        // and line weight, so it sits on top.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        DrawOutline();
        // The mark arguments use 8, the half-size of the 16 by 16 box.
        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Закрасить выключатель кругом.
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="deviceStatus">Состояние ТМ.</param>
    /// <param name="bgColorOff">Цвет фона, если выкл.</param>
    /// <param name="bgColorOn">Цвет фона, если вкл.</param>
    private void PaintCircle(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        // Works like PaintSquare, with a circle instead of a square.
        using var paint = new SKPaint();

        void DrawOutline()
        {
            // A radius of 8 fits the declared 16 by 16 size.
            canvas.DrawCircle(0f, 0f, 8f, paint);
        }

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 8f);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            if (bgColorOn != SKColor.Empty)
            {
                paint.Color = bgColorOn;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
        }
        else
        {
            if (bgColorOff != SKColor.Empty)
            {
                paint.Color = bgColorOff;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        DrawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Закрасить выключатель ромбом.
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="deviceStatus">Состояние ТМ.</param>
    /// <param name="bgColorOff">Цвет фона, если выкл.</param>
    /// <param name="bgColorOn">Цвет фона, если вкл.</param>
    private void PaintDiamond(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        // Unlike the square and circle, the diamond is stroked before the state is handled, so the
        // state fill is painted over the outline.
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        // The vertices (-8,0), (0,8), (8,0) and (0,-8) form a square turned 45 degrees that
        // touches the middle of each edge of the 16 by 16 box.
        path.MoveTo(-8f, 0f);
        path.LineTo(0f, 8f);
        path.LineTo(8f, 0f);
        path.LineTo(0f, -8f);
        path.Close();
        canvas.DrawPath(path, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 8f);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            // The same path is reused for the fill. There is no Empty check here, so with
            // SKColor.Empty, which is fully transparent, the fill adds nothing visible under
            // normal blending.
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOn;
            canvas.DrawPath(path, paint);
        }
        else
        {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOff;
            canvas.DrawPath(path, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Закрасить выключатель "ножичком".
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="deviceStatus">Состояние ТМ.</param>
    private void PaintKnife(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        // The knife style never fills; the state is shown by a 10-pixel bar inside the square
        // outline.
        using var paint = new SKPaint();

        void DrawOutline()
        {
            Draw.DrawSquareInCenter(canvas, 8f, paint);
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        // Neither the unreliable nor the malfunction branch draws a bar; only the mark and the
        // outline appear.
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 8f);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            // When on the bar is vertical, from (0,-5) to (0,5); when off it is horizontal, from
            // (-5,0) to (5,0).
            canvas.DrawLine(0f, -5f, 0f, 5f, paint);
        }
        else
        {
            canvas.DrawLine(-5f, 0f, 5f, 0f, paint);
        }

        // The square is drawn after the bar with the same stroke paint.
        DrawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Закрасить выключатель "ножичком" с цветной заливкой.
    /// </summary>
    /// <param name="canvas">Холст.</param>
    /// <param name="deviceStatus">Состояние ТМ.</param>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        // Combines a colored fill (red when on, green when off) with the knife bar.
        using var paint = new SKPaint();

        void DrawOutline()
        {
            Draw.DrawSquareInCenter(canvas, 8f, paint);
        }

        if (deviceStatus.IsUnreliable)
        {
            // This call passes the style-specific unreliable color as an extra argument instead of
            // the default one.
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 8f, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            paint.Color = ColorRed;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }
        else
        {
            paint.Color = ColorGreen;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }

        // The paint switches from fill to stroke for the bar and the outline, in the element color
        // and weight.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        // The state is checked again so the bar is drawn only when the state is known and is
        // painted over the fill drawn earlier.
        if (!deviceStatus.IsUnreliable && !deviceStatus.IsMalfunction)
        {
            if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0f, -5f, 0f, 5f, paint);
            }
            else
            {
                canvas.DrawLine(-5f, 0f, 5f, 0f, paint);
            }
        }

        DrawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Узнать стиль, в котором нужно рисовать объект.
    /// </summary>
    /// <returns>Стиль отрисовки.</returns>
    private SettingsSchemeBreakerStyle DetectStyle()
    {
        // Only the oil breaker style setting is read, so every Breaker in a scene uses that one
        // style.
        return Scene.SchemeSettings.SchemeBreakerOilStyle;
    }

    #endregion
}
