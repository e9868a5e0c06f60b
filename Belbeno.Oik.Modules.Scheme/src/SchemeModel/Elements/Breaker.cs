/*
 * Draws a switching breaker centred on the origin in one of several styles, chosen per breaker
 * subtype from the scene's scheme settings. DeviceStatus is computed once per paint from the main
 * status, the bindings and DefaultState, then passed to the style painter. Each painter shows
 * either an unreliable mark, a malfunction mark or a fill for the on/off state. It then draws the
 * outline and the leads at y ±6..±8 in the element colour, and device marks anchored at (6, 6) and
 * (6, −6).
 */
using AppBaseNs.DataPresentation;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Breaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    #region Overrides of Element

    /// <summary>
    /// A shape of radius 6 spans 12 across, and the leads reaching y ±8 span 16 in height.
    /// </summary>
    public override int Width => 12;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => default;

    #endregion

    #region Implementation of IDeviceElement

    public byte DefaultState { get; set; }

    #endregion

    #region Overrides of XyElement

    public override void Paint(SKCanvas canvas)
    {
        PaintCertainStyle(canvas, DetectStyle());
    }

    #endregion

    #region Own Methods

    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeBreakerStyle style)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, default);
        switch (style)
        {
            case SettingsSchemeBreakerStyle.Diamond:
                // Diamond and circle leave the off state unfilled (SKColor.Empty) and fill the on
                // state with the element colour.
                PaintDiamond(canvas, deviceStatus, SKColor.Empty, Color);
                break;

            case SettingsSchemeBreakerStyle.SquareRedGreen:
                // The argument order is off colour, then on colour: here red means off and green
                // means on; the next style swaps them.
                PaintSquare(canvas, deviceStatus, ColorRed, ColorGreen);
                break;

            case SettingsSchemeBreakerStyle.SquareGreenRed:
                PaintSquare(canvas, deviceStatus, ColorGreen, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.Circle:
                PaintCircle(canvas, deviceStatus, SKColor.Empty, Color);
                break;

            case SettingsSchemeBreakerStyle.SquareTransparentRed:
                PaintSquare(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.CircleTransparentRed:
                PaintCircle(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;

            case SettingsSchemeBreakerStyle.DiamondTransparentRed:
                PaintDiamond(canvas, deviceStatus, SKColor.Empty, ColorRed);
                break;
            
            case SettingsSchemeBreakerStyle.Knife:
                PaintKnife(canvas, deviceStatus);
                break;
            
            case SettingsSchemeBreakerStyle.Raldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;

            default:
                // Any style not listed draws a square that is unfilled when off and filled with
                // the element colour when on.
                PaintSquare(canvas, deviceStatus, SKColor.Empty, Color);
                break;
        }
    }

    private void PaintSquare(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn) =>
        PaintShape(canvas, deviceStatus, bgColorOff, bgColorOn, (c, p) => Draw.DrawSquareInCenter(c, 6, p));

    private void PaintCircle(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn) =>
        PaintShape(canvas, deviceStatus, bgColorOff, bgColorOn, (c, p) => c.DrawCircle(0, 0, 6, p));

    /// <summary>A square or circle breaker: the shape filled by state, its outline and the two leads.</summary>
    private void PaintShape(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn, Action<SKCanvas, SKPaint> drawShape)
    {
        using var paint = new SKPaint();
        // A mark replaces the state fill, because unreliable takes precedence over malfunction and
        // both take precedence over on/off.
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        }
        else if (deviceStatus.IsOn)
        {
            // An empty colour means that state is left unfilled.
            if (bgColorOn != SKColor.Empty)
            {
                paint.Color = bgColorOn;
                paint.Style = SKPaintStyle.Fill;
                drawShape(canvas, paint);
            }
        }
        else if (bgColorOff != SKColor.Empty)
        {
            paint.Color = bgColorOff;
            paint.Style = SKPaintStyle.Fill;
            drawShape(canvas, paint);
        }

        // The outline is drawn after the fill so it stays on top, and the same paint then draws
        // the leads.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        drawShape(canvas, paint);
        canvas.DrawLine(0, -8, 0, -6, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);
        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
    }

    private void PaintDiamond(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        canvas.DrawLine(0, -8, 0, -6, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);
        // Diamond vertices lie on the axes at ±6, inside the same 12-wide box as the square.
        path.MoveTo(-6, 0);
        path.LineTo(0, 6);
        path.LineTo(6, 0);
        path.LineTo(0, -6);
        path.Close();
        canvas.DrawPath(path, paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        }
        else if (deviceStatus.IsOn)
        {
            // Unlike PaintShape, the fill here is drawn after the outline, on the same path.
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

        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
    }
    
    private void PaintKnife(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        if (deviceStatus.IsUnreliable)
        {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        }
        else if (deviceStatus.IsOn)
        {
            // Knife: a vertical bar inside the square when on, a horizontal bar when off, with the
            // square outline drawn over it.
            canvas.DrawLine(0, -3, 0, 3, paint);
        }
        else
        {
            canvas.DrawLine(-3, 0, 3, 0, paint);
        }

        Draw.DrawSquareInCenter(canvas, 6, paint);
        canvas.DrawLine(0, -8, 0, -6, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);
        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
    }
    
    /// <summary>
    /// Raldeza style combines a red or green fill with the knife bar, and uses its own colour for
    /// the unreliable mark.
    /// </summary>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        if (deviceStatus.IsUnreliable)
        {
            // Raldeza passes its own colour for the unreliable mark.
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, Draw.ColorUnreliableRaldeza);
        }
        else if (deviceStatus.IsMalfunction)
        {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        }
        else if (deviceStatus.IsOn)
        {
            // Raldeza fills red when on and green when off.
            paint.Color = ColorRed;
            paint.Style = SKPaintStyle.Fill;
            Draw.DrawSquareInCenter(canvas, 6, paint);
        }
        else
        {
            paint.Color = ColorGreen;
            paint.Style = SKPaintStyle.Fill;
            Draw.DrawSquareInCenter(canvas, 6, paint);
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        // The knife bar is drawn only when no mark was drawn, so it never overlaps one.
        if (!deviceStatus.IsUnreliable && !deviceStatus.IsMalfunction)
        {
            if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -3, 0, 3, paint);
            }
            else
            {
                canvas.DrawLine(-3, 0, 3, 0, paint);
            }
        }

        Draw.DrawSquareInCenter(canvas, 6, paint);
        canvas.DrawLine(0, -8, 0, -6, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);
        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
    }

    private SettingsSchemeBreakerStyle DetectStyle()
    {
        // Subtype is cast to Modus.BreakerType. Air, Cf6 and Vacuum map to their own settings, and
        // every other value uses the oil style. Scene and SchemeSettings are dereferenced without
        // checks, so both must be set.
        return (Modus.BreakerType)Subtype switch
        {
            Modus.BreakerType.Air => Scene.SchemeSettings.SchemeBreakerAirStyle,
            Modus.BreakerType.Cf6 => Scene.SchemeSettings.SchemeBreakerCf6Style,
            Modus.BreakerType.Vacuum => Scene.SchemeSettings.SchemeBreakerVacuumStyle,
            _ => Scene.SchemeSettings.SchemeBreakerOilStyle
        };
    }

    /// <summary>
    /// Opaque pure green and pure red, used for the fixed red/green styles.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);

    private static readonly SKColor ColorRed = new(255, 0, 0);

    #endregion
}
