/*
 * Paints a disconnector in one of several styles taken from the scene settings. Paint picks a
 * style with DetectStyle and hands it to PaintCertainStyle. That method builds a DeviceStatus from
 * the element's bindings and default state and dispatches to one style painter. Every painter
 * checks the status in the same order: unreliable, intermediate, malfunction, on, then off. Each
 * finishes with DrawDeviceMarks.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разъединитель
/// </summary>
public class Disconnector: Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 12;
    public override int Height => 16;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    #region "Props"
    
    /// <summary>
    /// Passed to every DeviceStatus built here as the state to fall back on.
    /// </summary>
    public byte DefaultState { get; set; }
    #endregion

    /// <summary>
    /// Shared by all instances and used by the cylinder, Raldeza and knife red/green styles for the
    /// on, off and intermediate fills.
    /// </summary>
    private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
    private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
    private static readonly SKColor ColorYellow = new SKColor(255, 255, 0);

    public override void Paint(SKCanvas canvas)
    {
        var style = DetectStyle();
        PaintCertainStyle(canvas, style);
    }

    /// <summary>
    /// Public so a caller can force a style regardless of the settings. A new DeviceStatus is built
    /// on each call, so status changes show on the next paint. Any style value without a case falls
    /// to the default knife.
    /// </summary>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);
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
                // SKColors.Empty has zero alpha, so in this style the off state gets a transparent
                // fill and only the outline shows.
                PaintCylinder(canvas, deviceStatus, SKColors.Empty, ColorRed);
                break;
            case SettingsSchemeDisconnectorStyle.Raldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;
            case SettingsSchemeDisconnectorStyle.KnifeRedGreen:
                PaintKnifeRedGreen(canvas, deviceStatus);
                break;
            default:
                PaintDefaultStyle(canvas, deviceStatus);
                break;
        }
    }

    /// <summary>
    /// Draws terminal bars at y ±8 and a blade whose shape depends on the first status flag that
    /// holds. For example, a status that is both unreliable and on shows only the unreliable mark.
    /// </summary>
    private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using (var paint = new SKPaint())
        {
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
                // The diagonal is drawn on a canvas turned back by RotateAngle. Restore undoes the
                // turn before the device marks are drawn, so the marks keep the element's
                // rotation.
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle);
                canvas.DrawLine(-6, 6, 6, -6, paint);
                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                // On: a vertical blade joining the two bars. Off: a horizontal blade across the
                // gap between them.
                canvas.DrawLine(0, -6, 0, 6, paint);
            }
            else
            {
                canvas.DrawLine(-6, 0, 6, 0, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }
    }

    /// <summary>
    /// Like the default style, but the bottom contact depends on state. Every state except off
    /// draws a bar at y 8. Off draws a circle of radius 2 at y 6, with the blade tilted from (2,4)
    /// to (6,-6).
    /// </summary>
    private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        void DrawBottomConnectWhenOn(SKPaint paint)
        {
            canvas.DrawLine(-4, 8, 4, 8, paint); // нижний контакт
        }
        
        void DrawBottomConnectWhenOff(SKPaint paint)
        {
            canvas.DrawCircle(0, 6, 2, paint); // "зануленный" нижний контакт
        }
        
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawLine(-4, -8, 4, -8, paint);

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
            else if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -6, 0, 6, paint);
                DrawBottomConnectWhenOn(paint);
            }
            else
            {
                canvas.DrawLine(2, 4, 6, -6, paint);
                DrawBottomConnectWhenOff(paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }
    }

    /// <summary>
    /// The bottom contact is always a circle of radius 2 at y 6, spanning 4 to 8. When on, the
    /// blade runs from -4 to 4, and a matching top circle at y -6 spans -8 to -4, so the blade
    /// touches both circles.
    /// </summary>
    public void PaintKnifeTwoCirclesStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawCircle(0, 6, 2, paint); // нижний контакт
            canvas.DrawLine(-4, -8, 4, -8, paint);

            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus,0, 0, 6);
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
            else if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -4, 0, 4, paint);
                canvas.DrawCircle(0, -6, 2, paint); // верхний контакт
            }
            else
            {
                canvas.DrawLine(2, 4, 6, -6, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }
    }

    /// <summary>
    /// Draws a capsule outline spanning y -8 to 8. It uses a fill pass whose colour depends on
    /// state, then a stroke pass in the element colour. Unreliable and malfunction states skip the
    /// fill and show only their mark and the outline.
    /// </summary>
    private void PaintCylinder(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using (var paint = new SKPaint())
        {
            using (var path = new SKPath())
            {
                void DrawOutline()
                {
                    // The first arc starts at -180 degrees and sweeps over the top of the rect
                    // (-4,-8,4,0), ending at (4,-4). The second starts at 0 and sweeps under the
                    // rect (-4,0,4,8) from (4,4) to (-4,4). The closing line rejoins (-4,-4).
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

                // Colour and style are reset after the fill branch, and the line weight is applied
                // only here, so the outline always uses the element colour and weight.
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;
                UpdatePaintWeight(paint);
                DrawOutline();

                DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
            }
        }
    }

    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using (var paint = new SKPaint())
        {
            // The paint colour is chosen before any drawing. Unreliable uses the Raldeza
            // unreliable colour, on is red, off is green. Any other status keeps the element
            // colour, so the terminals and blade share the state colour.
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

            // This style uses a tighter ±6 frame with short stubs out to ±8. The failure mark and
            // device marks are given the same ±6 box.
            canvas.DrawLine(0, -8, 0, -6, paint);
            canvas.DrawLine(0, 8, 0, 6, paint);
            canvas.DrawLine(-4, -6, 4, -6, paint);
            canvas.DrawLine(-4, 6, 4, 6, paint);

            if (deviceStatus.IsUnreliable)
            {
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
            else if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -6, 0, 6, paint);
            }
            else
            {
                canvas.DrawLine(-6, 0, 6, 0, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
        }
    }

    /// <summary>
    /// Intermediate draws a yellow diagonal. On fills a narrow vertical green rectangle between the
    /// bars. Off adds short stubs and fills a flat, wide red rectangle. The bars themselves stay in
    /// the element colour because they are drawn before any branch changes the paint.
    /// </summary>
    private void PaintKnifeRedGreen(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using (var paint = new SKPaint())
        {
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
            else if (deviceStatus.IsOn)
            {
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

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }
    }

    /// <summary>
    /// Regime elements read the regime style setting and all others read the general one. Both are
    /// read from Scene on every paint, so a settings change shows on the next paint.
    /// </summary>
    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        if (IsRegimeElement)
        {
            return Scene.SchemeSettings.SchemeDisconnectorRegimeStyle;
        }

        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }
}
