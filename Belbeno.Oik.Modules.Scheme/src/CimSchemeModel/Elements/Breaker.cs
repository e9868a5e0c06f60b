/*
 * Draws a 16x16 breaker symbol centred on the origin in one of several looks chosen from the
 * scene's scheme settings, shaded by the device's live state. Paint asks DetectStyle for the look
 * and hands it to PaintCertainStyle. PaintCertainStyle builds one DeviceStatus and routes to a
 * shape painter, passing a pair of fill colours for the off and on states. Each painter checks the
 * status flags in a fixed order: unreliable, then malfunction, then on or off. So exactly one
 * state treatment is drawn, and every painter ends with DrawDeviceMarks.
 */
using System;
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class Breaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;
    /// <summary>
    /// Fed into each DeviceStatus built during painting, together with the scene, the main status
    /// and the bindings.
    /// </summary>
    public bool IsOnByDefault { get; set; }
    public override void Paint(SKCanvas canvas)
    {
        // Requires Scene to be set, because DetectStyle dereferences it with the null-forgiving
        // operator.
        PaintCertainStyle(canvas, DetectStyle());
    }
    public void PaintCertainStyle(SKCanvas canvas, AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle style)
    {
        // Built once per paint so that every branch below reads the same flags.
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
        // Colours are passed as off, then on, and SKColor.Empty means no fill for that state. For
        // example, Square fills green when on and red when off, while Rus swaps them to red when
        // on and green when off.
        switch (style)
        {
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Diamond:
                PaintDiamond(canvas, deviceStatus, SKColor.Empty, Color);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Square:
                PaintSquare(canvas, deviceStatus, ColorRed, ColorGreen);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Rus:
                PaintSquare(canvas, deviceStatus, ColorGreen, ColorRed);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Circle:
                PaintCircle(canvas, deviceStatus, SKColor.Empty, Color);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Oil:
                PaintSquare(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Vacuum:
                PaintCircle(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Gas:
                PaintDiamond(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Knife:
                PaintKnife(canvas, deviceStatus);
                break;
            case AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle.Raldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;
            // Any style value not listed falls back to a square filled with the element colour
            // when on and left unfilled when off.
            default:
                PaintSquare(canvas, deviceStatus, SKColor.Empty, Color);
                break;
        }
    }
    void PaintSquare(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using var paint = new SKPaint();
        // The lambda captures paint itself, so each call draws with whatever colour and style
        // paint holds at that moment. The same lambda serves first for the fill and then for the
        // outline.
        Action drawOutline = () => Draw.DrawSquareInCenter(canvas, 8f, paint);

        // Unreliable takes precedence over malfunction, and both of them replace the on/off fill.
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus.IsOn)
        {
            if (bgColorOn != SKColor.Empty)
            {
                paint.Color = bgColorOn;
                paint.Style = SKPaintStyle.Fill;
                drawOutline();
            }
        }
        else
        {
            if (bgColorOff != SKColor.Empty)
            {
                paint.Color = bgColorOff;
                paint.Style = SKPaintStyle.Fill;
                drawOutline();
            }
        }

        // The stroke is drawn after any fill so the outline stays visible on top of it.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        drawOutline();

        // Every breaker style passes the same extents, 8, 8, 8 and -8, which are half of Width and
        // Height.
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }
    void PaintCircle(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using var paint = new SKPaint();
        Action drawOutline = () => canvas.DrawCircle(0, 0, 8, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus.IsOn)
        {
            if (bgColorOn != SKColor.Empty)
            {
                paint.Color = bgColorOn;
                paint.Style = SKPaintStyle.Fill;
                drawOutline();
            }
        }
        else
        {
            if (bgColorOff != SKColor.Empty)
            {
                paint.Color = bgColorOff;
                paint.Style = SKPaintStyle.Fill;
                drawOutline();
            }
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        drawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }
    void PaintDiamond(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        // Diamond vertices sit at ±8 on each axis, matching half of Width and Height.
        path.MoveTo(-8, 0);
        path.LineTo(0, 8);
        path.LineTo(8, 0);
        path.LineTo(0, -8);
        path.Close();
        // Unlike the square and circle painters, this one strokes the outline before the state
        // branch. The fill afterwards reuses the same path with no SKColor.Empty check.
        canvas.DrawPath(path, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus.IsOn)
        {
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

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }
    void PaintKnife(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        Action drawOutline = () => Draw.DrawSquareInCenter(canvas, 8f, paint);

        // The knife never fills. Paint is put into stroke mode up front because the bar and the
        // outline both use it.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus.IsOn)
        {
            // On is a vertical bar and off is a horizontal bar, each 10 units long inside the
            // 16-unit square.
            canvas.DrawLine(0, -5, 0, 5, paint);
        }
        else
        {
            canvas.DrawLine(-5, 0, 5, 0, paint);
        }

        drawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }
    /// <summary>
    /// Raldeza fills red when on and green when off, draws the knife bar on top, and uses its own
    /// colour for the unreliable mark.
    /// </summary>
    void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        Action drawOutline = () => Draw.DrawSquareInCenter(canvas, 8f, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else if (deviceStatus.IsOn)
        {
            paint.Color = ColorRed;
            paint.Style = SKPaintStyle.Fill;
            drawOutline();
        }
        else
        {
            paint.Color = ColorGreen;
            paint.Style = SKPaintStyle.Fill;
            drawOutline();
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        // The bar is skipped when the unreliable or failure mark was drawn, so it is never painted
        // over those marks.
        if (!deviceStatus.IsUnreliable && !deviceStatus.IsMalfunction)
        {
            if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -5, 0, 5, paint);
            }
            else
            {
                canvas.DrawLine(-5, 0, 5, 0, paint);
            }
        }

        // The outline comes last so it sits over both the fill and the bar.
        drawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// This single setting chooses every breaker style, not only the oil one.
    /// </summary>
    AppBaseNs.DataPresentation.SettingsSchemeBreakerStyle DetectStyle()
        => Scene!.SchemeSettings.SchemeBreakerOilStyle;

    /// <summary>
    /// Pure green and pure red, shared by the Square, Rus, Oil, Vacuum, Gas and Raldeza styles.
    /// </summary>
    static readonly SKColor ColorGreen = new(0, 255, 0);
    static readonly SKColor ColorRed = new(255, 0, 0);
}
