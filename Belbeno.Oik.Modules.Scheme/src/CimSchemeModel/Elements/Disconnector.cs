/*
 * Draws a disconnector symbol in one of several styles chosen by the scene's SchemeSettings. Paint
 * reads the style and hands it to PaintCertainStyle. PaintCertainStyle builds a fresh DeviceStatus
 * and dispatches to one painter per style. Every painter except Raldeza checks the status in the
 * same order: unreliable, intermediate, malfunction, then on or off. Raldeza picks its colour in
 * its own order first. Coordinates are centred on the element, with bars at y = ±8 matching Height
 * 16. PaintCertainStyle is public so that DrawoutDisconnector can paint an inner disconnector in a
 * given style.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Disconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    /// <summary>
    /// The cylinder style fills green when off and red when on, and Raldeza likewise colours on red
    /// and off green. KnifeRedGreen shows green when on and red when off. Yellow marks the
    /// intermediate state in the cylinder and KnifeRedGreen styles.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);
    private static readonly SKColor ColorRed = new(255, 0, 0);
    private static readonly SKColor ColorYellow = new(255, 255, 0);

    public override int Width
    {
        get { return 12; }
    }

    public override int Height
    {
        get { return 16; }
    }

    public override bool IsRotateEnabled
    {
        get { return true; }
    }

    public override bool IsMirrorEnabled
    {
        get { return false; }
    }

    /// <summary>
    /// Passed into DeviceStatus on every paint, and copied onto the inner disconnector by
    /// DrawoutDisconnector.
    /// </summary>
    public bool IsOnByDefault { get; set; }


    /// <summary>
    /// The style is read from Scene.SchemeSettings on each call, so Scene must be set before
    /// painting, and a changed setting shows on the next repaint.
    /// </summary>
    public override void Paint(SKCanvas canvas)
    {
        PaintCertainStyle(canvas, DetectStyle());
    }

    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
    {
        // Built anew per paint from the current MainTmStatus and Bindings, so no status is kept
        // between paints; the chosen painter gets this one instance.
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
        switch (style)
        {
            case SettingsSchemeDisconnectorStyle.DisconnectorKnifeCircle:
                PaintKnifeCircleStyle(canvas, deviceStatus);
                break;

            case SettingsSchemeDisconnectorStyle.DisconnectorCylinder:
                PaintCylinder(canvas, deviceStatus, ColorGreen, ColorRed);
                break;

            case SettingsSchemeDisconnectorStyle.DisconnectorKnifeTwoCircles:
                PaintKnifeTwoCirclesStyle(canvas, deviceStatus);
                break;

            case SettingsSchemeDisconnectorStyle.DisconnectorCylinderOnlyRed:
                PaintCylinder(canvas, deviceStatus, SKColors.Empty, ColorRed);
                break;

            // Style 5
            case SettingsSchemeDisconnectorStyle.DisconnectorRaldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;

            // Style 6
            case SettingsSchemeDisconnectorStyle.DisconnectorKnifeRedGreen:
                PaintKnifeRedGreen(canvas, deviceStatus);
                break;

            // Style 0
            default:
                // Reached by the style-0 value and by any enum value that has no case of its own.
                PaintDefaultStyle(canvas, deviceStatus);
                break;
        }
    }

    /// <summary>
    /// Plain knife: the bars at y = ±8 are drawn in every state. Between them comes one state
    /// figure: a vertical blade joining the bars when on, or a horizontal one across the gap when
    /// off.
    /// </summary>
    private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;

        UpdatePaintWeight(paint);

        // draw device knives
        canvas.DrawLine(-4, -8, 4, -8, paint);
        canvas.DrawLine(-4, 8, 4, 8, paint);

        // The branch order sets precedence: an unreliable status hides malfunction, and the on/off
        // blade appears only when none of the three flags is set.
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            // Save/Restore confine the -RotateAngle counter-rotation to this diagonal, so the
            // device marks drawn afterwards use the normal transform.
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                // draw vertical section
                canvas.DrawLine(0, -6, 0, 6, paint);
            }
            else
            {
                // draw horizontal section
                canvas.DrawLine(-6, 0, 6, 0, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// Same as the default, except in the plain off state. There the blade tilts from (2,4) to
    /// (6,-6), and the bottom bar is replaced by a circle of radius 2 at (0,6). Every other state
    /// keeps the bottom bar.
    /// </summary>
    private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;

        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-4, -8, 4, -8, paint); // top line

        void DrawBottomConnectWhenOn(SKPaint paint) => canvas.DrawLine(-4, 8, 4, 8, paint);

        void DrawBottomConnectWhenOff(SKPaint paint) => canvas.DrawCircle(0, 6, 2, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            DrawBottomConnectWhenOn(paint);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
            DrawBottomConnectWhenOn(paint);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
            DrawBottomConnectWhenOn(paint);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -6, 0, 6, paint);
                DrawBottomConnectWhenOn(paint);
            }
            else
            {
                canvas.DrawLine(2, 4, 6, -6, paint);
                DrawBottomConnectWhenOff(paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// The bottom circle at (0,6) is drawn in every state. When on, a shortened blade (-4..4) is
    /// drawn with a second circle at (0,-6). When off, the blade tilts from (2,4) to (6,-6) with no
    /// top circle.
    /// </summary>
    public void PaintKnifeTwoCirclesStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;

        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawCircle(0, 6, 2, paint);
        canvas.DrawLine(-4, -8, 4, -8, paint); // top line

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -4, 0, 4, paint);
                canvas.DrawCircle(0, -6, 2, paint);
            }
            else
            {
                canvas.DrawLine(2, 4, 6, -6, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// The capsule is filled according to state, then stroked in the element Color. The fill
    /// colours come from the caller, so the two cylinder styles differ only in the off fill.
    /// Unreliable and malfunction leave the capsule unfilled.
    /// </summary>
    private void PaintCylinder(SKCanvas canvas, DeviceStatus deviceStatus, SKColor colorVnOff, SKColor colorVnOn)
    {
        // a=8, r=4, h=8
        using var paint = new SKPaint();
        using var path = new SKPath();

        // The shape runs from (-4,-4) over the top arc to (4,-4), down a side to (4,4), under the
        // bottom arc to (-4,4), and back up. It uses whatever colour and style paint holds at call
        // time.
        void DrawOutline()
        {
            path.MoveTo(-4, -4);
            path.ArcTo(new SKRect(-4, -8, 4, 0), -180, 180, false);
            path.LineTo(4, 4);
            path.ArcTo(new SKRect(-4, 0, 4, 8), 0, 180, false);
            path.LineTo(-4, -4);
            canvas.DrawPath(path, paint);
        }

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 4);
        }
        else if (deviceStatus.IsIntermediate)
        {
            paint.Color = ColorYellow;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                paint.Color = colorVnOn;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
            else
            {
                paint.Color = colorVnOff;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
        }

        // The stroke pass comes after the fill so the outline stays visible over it, in every
        // state.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        DrawOutline();

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    /// <summary>
    /// The whole symbol takes one colour chosen before drawing. The bars sit at y = ±6 with stubs
    /// out to ±8, so the failure and device marks get ±6 extents instead of ±8.
    /// </summary>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();

        // Precedence is the unreliable colour, then red for on, then green for off. A status that
        // is neither on nor off, such as intermediate or malfunction, keeps the element Color.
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

        canvas.DrawLine(0, -8, 0, -6, paint); // line in the middle
        canvas.DrawLine(0, 8, 0, 6, paint); // line in the middle

        canvas.DrawLine(-4, -6, 4, -6, paint); // top line
        canvas.DrawLine(-4, 6, 4, 6, paint); // bottom line

        if (deviceStatus.IsUnreliable)
        {
            // Explicit colours make the mark match the Raldeza unreliable colour chosen above.
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                // draw vertical section
                canvas.DrawLine(0, -6, 0, 6, paint);
            }
            else
            {
                // draw horizontal section
                canvas.DrawLine(-6, 0, 6, 0, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
    }

    /// <summary>
    /// The bars stay in the element Color, and the state figure gets its own colour. Intermediate
    /// draws a yellow diagonal and on draws a thin green vertical rectangle. Off draws a red
    /// horizontal one with stubs from each bar toward the centre.
    /// </summary>
    private void PaintKnifeRedGreen(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        UpdatePaintWeight(paint);

        canvas.DrawLine(-4, -8, 4, -8, paint);
        canvas.DrawLine(-4, 8, 4, 8, paint);

        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsIntermediate)
        {
            paint.Color = ColorYellow;
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 6, 6, -6, paint);
            canvas.Restore();
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        }
        else
        {
            if (deviceStatus.IsOn)
            {
                // Paint is recoloured only after the bars are drawn, so they keep the element
                // Color.
                paint.Color = ColorGreen;
                paint.Style = SKPaintStyle.Fill;
                Draw.DrawRectInCenter(canvas, 1.5f, 7, paint);
            }
            else
            {
                canvas.DrawLine(0, -8, 0, -6, paint);
                canvas.DrawLine(0, 8, 0, 6, paint);

                paint.Color = ColorRed;
                paint.Style = SKPaintStyle.Fill;
                Draw.DrawRectInCenter(canvas, 6, 1.5f, paint);
            }
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
    }

    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }
}
