/*
 * Paints a disconnector in one of several styles picked from the scene's scheme settings. Paint
 * reads the style, and PaintCertainStyle builds a DeviceStatus from the scene, main TM status,
 * bindings and IsOnByDefault, then hands it to one painter per style. Every painter tests the
 * status in the same order: unreliable, then intermediate, then malfunction, then on or off. A
 * status that is both unreliable and on therefore shows the unreliable mark and no blade. Each
 * painter ends with DrawDeviceMarks, and symbols are laid out around the origin with terminals at
 * y -8 and 8.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class Disconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Fixed colours used by the cylinder, Raldeza and red-green styles; they replace the element
    /// Color only for state fills and state strokes.
    /// </summary>
    private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
    private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
    private static readonly SKColor ColorYellow = new SKColor(255, 255, 0);

    public override int Width => 12;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    /// <summary>
    /// Passed into every DeviceStatus built by PaintCertainStyle.
    /// </summary>
    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        // The style is looked up on every paint, so a change in scene settings shows at the next
        // repaint without touching the element.
        PaintCertainStyle(canvas, DetectStyle());
    }

    /// <summary>
    /// Public so a caller can paint with a given style regardless of the scene setting. The status
    /// is rebuilt on each call, with false as its last argument, while the drawout elements pass
    /// true.
    /// </summary>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);

        switch (style)
        {
            case SettingsSchemeDisconnectorStyle.KnifeCircle:
                PaintKnifeCircleStyle(canvas, deviceStatus);
                break;
            case SettingsSchemeDisconnectorStyle.CylinderGreenRed:
                PaintCylinder(canvas, deviceStatus, ColorGreen, ColorRed);
                break;
            case SettingsSchemeDisconnectorStyle.KnifeTwoCircles:
                PaintKnifeTwoCirclesStyle(canvas, deviceStatus);
                break;
            case SettingsSchemeDisconnectorStyle.CylinderTransparentRed:
                // SKColors.Empty is fully transparent, so in the off state the fill pass leaves
                // the inside clear and only the outline shows.
                PaintCylinder(canvas, deviceStatus, SKColors.Empty, ColorRed);
                break;
            case SettingsSchemeDisconnectorStyle.Raldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;
            case SettingsSchemeDisconnectorStyle.KnifeRedGreen:
                PaintKnifeRedGreen(canvas, deviceStatus);
                break;
            // Any style value not listed above gets the plain style.
            default:
                PaintDefaultStyle(canvas, deviceStatus);
                break;
        }
    }

    /// <summary>
    /// Plain style: fixed bars at y -8 and 8 act as terminals, and the blade between them is
    /// vertical when on and horizontal when off. DrawLine strokes whatever the paint style, so
    /// IsStroke is not set here.
    /// </summary>
    private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-4f, -8f, 4f, -8f, paint);
        canvas.DrawLine(-4f, 8f, 4f, 8f, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            // Turning by -RotateAngle cancels a turn of RotateAngle. If the canvas carries the
            // element's rotation, the intermediate slash keeps one screen direction however the
            // element is rotated. Restore must follow, so DrawDeviceMarks below is not drawn
            // turned.
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6f, 6f, 6f, -6f, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else
        {
            // Example: on draws (0, -6) to (0, 6), leaving a 2 unit gap to each terminal bar at
            // ±8. Off draws (-6, 0) to (6, 0) across the axis.
            if (deviceStatus.IsOn)
                canvas.DrawLine(0f, -6f, 0f, 6f, paint);
            else
                canvas.DrawLine(-6f, 0f, 6f, 0f, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Knife style: only the top bar is fixed. The bottom contact is a bar at y 8 in every state
    /// but off. When off it becomes a circle of radius 2 at (0, 6), spanning y 4 to 8, and the
    /// blade swings open from (2, 4) to (6, -6). The local functions capture canvas from the
    /// enclosing method.
    /// </summary>
    private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-4f, -8f, 4f, -8f, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            DrawBottomConnectWhenOn(paint);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6f, 6f, 6f, -6f, paint);
            canvas.Restore();
            DrawBottomConnectWhenOn(paint);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
            DrawBottomConnectWhenOn(paint);
        }
        else if (deviceStatus.IsOn)
        {
            canvas.DrawLine(0f, -6f, 0f, 6f, paint);
            DrawBottomConnectWhenOn(paint);
        }
        else
        {
            canvas.DrawLine(2f, 4f, 6f, -6f, paint);
            DrawBottomConnectWhenOff(paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);

        void DrawBottomConnectWhenOn(SKPaint paint)
        {
            canvas.DrawLine(-4f, 8f, 4f, 8f, paint);
        }

        void DrawBottomConnectWhenOff(SKPaint paint)
        {
            canvas.DrawCircle(0, 6, 2, paint);
        }
    }

    /// <summary>
    /// Two-circle knife: the bottom circle at (0, 6) and the top bar are always drawn. Only the on
    /// state adds the top circle at (0, -6), spanning -8 to -4 so it touches the bar, and a blade
    /// from y -4 to 4 joining the two circles.
    /// </summary>
    public void PaintKnifeTwoCirclesStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawCircle(0f, 6f, 2f, paint);
        canvas.DrawLine(-4f, -8f, 4f, -8f, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6f, 6f, 6f, -6f, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            canvas.DrawLine(0, -4, 0, 4, paint);
            canvas.DrawCircle(0f, -6f, 2f, paint);
        }
        else
        {
            canvas.DrawLine(2f, 4f, 6f, -6f, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Draws in two passes with one paint. First comes a fill in the state colour: yellow for
    /// intermediate, otherwise bgColorOn or bgColorOff. Then the outline is stroked in the element
    /// Color on top. Unreliable and malfunction states skip the fill and get only their mark and
    /// the outline, with the unreliable mark at radius 4 rather than 6. UpdatePaintWeight is
    /// applied only before the outline pass.
    /// </summary>
    private void PaintCylinder(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 4f);
        }
        else if (deviceStatus.IsIntermediate)
        {
            paint.Color = ColorYellow;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else if (deviceStatus.IsOn)
        {
            paint.Color = bgColorOn;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }
        else
        {
            paint.Color = bgColorOff;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        DrawOutline();

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);

        // The outline is a capsule 8 wide and 16 tall. An arc in the box (-4, -8)-(4, 0) starts at
        // -180 degrees, the point (-4, -4), and sweeps 180 through the top (0, -8) to (4, -4). A
        // side runs down to (4, 4), the mirror arc passes through (0, 8) to (-4, 4), and the left
        // side closes back up. Each call appends these contours to the same path before drawing
        // it.
        void DrawOutline()
        {
            path.MoveTo(-4f, -4f);
            path.ArcTo(new SKRect(-4f, -8f, 4f, 0f), -180f, 180f, false);
            path.LineTo(4f, 4f);
            path.ArcTo(new SKRect(-4f, 0f, 4f, 8f), 0f, 180f, false);
            path.LineTo(-4f, -4f);

            canvas.DrawPath(path, paint);
        }
    }

    /// <summary>
    /// Raldeza style colours the whole symbol by state. It uses the Raldeza unreliable colour, red
    /// when on, green when off, and the element Color otherwise. IsOff is tested separately, so a
    /// status that is neither on nor off keeps Color. Leads from ±8 end on bars at ±6, and the
    /// failure mark and device marks use 6 where other styles use 8.
    /// </summary>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliableRaldeza;
        }
        else if (deviceStatus.IsOn)
        {
            paint.Color = ColorRed;
        }
        else if (deviceStatus.IsOff)
        {
            paint.Color = ColorGreen;
        }
        else
        {
            paint.Color = Color;
        }
        UpdatePaintWeight(paint);

        canvas.DrawLine(0f, -8f, 0f, -6f, paint);
        canvas.DrawLine(0f, 8f, 0f, 6f, paint);
        canvas.DrawLine(-4f, -6f, 4f, -6f, paint);
        canvas.DrawLine(-4f, 6f, 4f, 6f, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0f, 0f, 6f, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6f, 6f, 6f, -6f, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6f, 6f, 6f, -6f);
        }
        else
        {
            if (deviceStatus.IsOn)
                canvas.DrawLine(0f, -6f, 0f, 6f, paint);
            else
                canvas.DrawLine(-6f, 0f, 6f, 0f, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 6f, 6f, 6f, -6f);
    }

    /// <summary>
    /// Red-green knife: the terminal bars, and the off-state stubs, stay in the element Color. The
    /// paint's colour and Fill style are changed just before the part they apply to, and nothing
    /// later reuses the paint.
    /// </summary>
    private void PaintKnifeRedGreen(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-4f, -8f, 4f, -8f, paint);
        canvas.DrawLine(-4f, 8f, 4f, 8f, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            // Yellow is set only in this branch; the paint is not used again afterwards, so it
            // needs no reset.
            paint.Color = ColorYellow;
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6f, 6f, 6f, -6f, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8f, 8f, 8f, -8f);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                // On is a thin vertical green bar 1.5 by 7, while off is a wide horizontal red bar
                // 6 by 1.5 with short stubs, the reverse of the Raldeza colours.
                paint.Color = ColorGreen;
                paint.Style = SKPaintStyle.Fill;
                Draw.DrawRectInCenter(canvas, 1.5f, 7f, paint);
            }
            else
            {
                // The stubs from the terminals at ±8 to ±6 are drawn before the colour switch, so
                // they keep the element Color.
                canvas.DrawLine(0f, -8f, 0f, -6f, paint);
                canvas.DrawLine(0f, 8f, 0f, 6f, paint);
                paint.Color = ColorRed;
                paint.Style = SKPaintStyle.Fill;
                Draw.DrawRectInCenter(canvas, 6f, 1.5f, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8f, 8f, 8f, -8f);
    }

    /// <summary>
    /// Reads Scene.SchemeSettings on each call, so Scene and its settings must be set before any
    /// paint.
    /// </summary>
    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }
}
