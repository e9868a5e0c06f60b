/*
 * Draws a 12-by-16 switching element in one of several styles taken from the scene's settings,
 * with a separate setting for regime elements. Paint asks DetectStyle for the style and
 * PaintCertainStyle dispatches on it. Three styles hand the drawing to a freshly built Breaker or
 * Disconnector that gets this element's scene, colors, status, default state, rotation, scale and
 * bindings. The remaining styles are drawn here from a DeviceStatus: leads end at y = ±8 around a
 * body within ±6, a state-dependent fill or mark is added, and DrawDeviceMarks comes last. In
 * every local style the unreliable check comes first, so it replaces any other state mark.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class LoadBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement {
    public override int Width => 12;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;
    public byte DefaultState { get; set; }

    private static readonly SKColor ColorGreen = new(0, 255, 0);
    private static readonly SKColor ColorRed = new(255, 0, 0);
    private static readonly SKColor ColorYellow = new(255, 255, 0);

    public override void Paint(SKCanvas canvas) {    
        PaintCertainStyle(canvas, DetectStyle());
    }

    /// <summary>
    /// Can be called with any style, bypassing DetectStyle. The status is built once here and
    /// shared by whichever local style runs. The delegated styles do not use it and pass the raw
    /// MainTmStatus, DefaultState and bindings on instead.
    /// </summary>
    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeLoadBreakerStyle style) {
        DeviceStatus deviceStatus = new(Scene, MainTmStatus, Bindings, DefaultState, false);

        switch (style) {
            case SettingsSchemeLoadBreakerStyle.Default:
                PaintDefaultStyle(canvas);
                break;
            case SettingsSchemeLoadBreakerStyle.Triangle:
                PaintTriangleStyle(canvas, deviceStatus);
                break;
            case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsGreenRed:
                PaintDiamondWithConnectors(canvas, deviceStatus, ColorGreen, ColorRed);
                break;
            case SettingsSchemeLoadBreakerStyle.KnifeTwoCircles:
                PaintKnifeTwoCirclesStyle(canvas);
                break;
            case SettingsSchemeLoadBreakerStyle.DiamondTransparentRed:
                PaintDiamondTransparentRedStyle(canvas);
                break;
            case SettingsSchemeLoadBreakerStyle.Raldeza:
                PaintRaldeza(canvas, deviceStatus);
                break;
            case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsRedGreen:
                PaintDiamondWithConnectors(canvas, deviceStatus, ColorRed, ColorGreen);
                break;
            case SettingsSchemeLoadBreakerStyle.DiamondKnifeModusLike:
                PaintDiamondKnifeModusLike(canvas, deviceStatus);
                break;
            // Any value outside the listed members, such as an unrecognized integer cast to the
            // enum, falls back to the Breaker drawing used for Default.
            default:
                PaintDefaultStyle(canvas);
                break;
        }
    }

    /// <summary>
    /// Copies this element's properties and every binding into a new Breaker on each paint, so the
    /// Breaker draws from the same inputs; the Breaker is dropped after drawing.
    /// </summary>
    private void PaintDefaultStyle(SKCanvas canvas) {
        Breaker breaker = new() {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.Paint(canvas);
    }

    /// <summary>
    /// Copies the same properties and bindings into a Disconnector and forces its KnifeTwoCircles
    /// style.
    /// </summary>
    private void PaintKnifeTwoCirclesStyle(SKCanvas canvas) {
        Disconnector disconnector = new() {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };
        Bindings.ForEach(b => disconnector.AddBinding(b));
        disconnector.PaintCertainStyle(canvas, SettingsSchemeDisconnectorStyle.KnifeTwoCircles);
    }
    
    /// <summary>
    /// Copies the same inputs into a Breaker and forces its DiamondTransparentRed style.
    /// </summary>
    private void PaintDiamondTransparentRedStyle(SKCanvas canvas) {
        Breaker breaker = new() {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.PaintCertainStyle(canvas, SettingsSchemeBreakerStyle.DiamondTransparentRed);
    }

    /// <summary>
    /// A downward triangle with corners (-6, -6), (6, -6) and (0, 6) is always stroked, then filled
    /// in the same color when the device is on. There is no intermediate branch, so an intermediate
    /// status shows only the outline unless it also reads as malfunction or on.
    /// </summary>
    private void PaintTriangleStyle(SKCanvas canvas, DeviceStatus deviceStatus) {
        using SKPaint paint = new();
        using SKPath path = new();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        path.MoveTo(-6, -6);
        path.LineTo(6, -6);
        path.LineTo(0, 6);
        path.Close();
        canvas.DrawLine(0, -8, 0, -6, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);
        canvas.DrawPath(path, paint);
        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, 0 - 6, 0 + 6, 0 + 6, 0 - 6);
        } else if (deviceStatus.IsOn) {
            paint.Style = SKPaintStyle.Fill;
            canvas.DrawPath(path, paint);
        }
        DrawDeviceMarks(canvas, deviceStatus, 0 + 6, 0 + 6, 0 + 6, 0 - 6);
    }

    /// <summary>
    /// Bars at y = ±6 span the body, with a diamond with vertices (±6, 0) and (0, ±6) between them.
    /// bgColorOff and bgColorOn fill the diamond for off and on, which is how the two diamond
    /// styles swap the meaning of green and red.
    /// </summary>
    private void PaintDiamondWithConnectors(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn) {
        using SKPaint paint = new();

        // Closes over paint, so each call draws with whatever color and style was set just before
        // it. The path is rebuilt on every call.
        void DrawOutline() {
            using SKPath path = new();
            path.MoveTo(0 - 6, 0);
            path.LineTo(0, 0 + 6);
            path.LineTo(0 + 6, 0);
            path.LineTo(0, 0 - 6);
            path.Close();
            canvas.DrawPath(path, paint);
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        canvas.DrawLine(0, 0 - 8, 0, 0 - 6, paint);
        canvas.DrawLine(0, 0 + 8, 0, 0 + 6, paint);
        canvas.DrawLine(0 - 6, 0 - 6, 0 + 6, 0 - 6, paint);
        canvas.DrawLine(0 - 6, 0 + 6, 0 + 6, 0 + 6, paint);
        // Unreliable wins over intermediate, intermediate over malfunction, and malfunction over
        // on. Everything else, including a plain off state, gets the off fill.
        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        } else if (deviceStatus.IsIntermediate) {
            paint.Color = ColorYellow;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, 0 - 6, 0 + 6, 0 + 6, 0 - 6);
        } else if (deviceStatus.IsOn) {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOn;
            DrawOutline();
        } else {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOff;
            DrawOutline();
        }
        // Resets the element color and stroke style after any fill and strokes the outline again,
        // so the edge stays visible over the fill or mark.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        DrawOutline();
        DrawDeviceMarks(canvas, deviceStatus, 0 + 6, 0 + 6, 0 + 6, 0 - 6);
    }

    /// <summary>
    /// The whole symbol is colored by state: the unreliable color, red when on, green when off, and
    /// the element Color for a status that is neither on nor off. The top lead ends in a crossbar
    /// at y = -6 and a radius-2 circle centred at (0, -4). The circle's bottom at y = -2 is where
    /// the on-state blade starts.
    /// </summary>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus) {
        using SKPaint p = new();
        if (deviceStatus.IsUnreliable) {
            p.Color = Draw.ColorUnreliableRaldeza;
        } else if (deviceStatus.IsOn) {
            p.Color = ColorRed;
        } else if (deviceStatus.IsOff) {
            p.Color = ColorGreen;
        } else {
            p.Color = Color;
        }
        p.IsStroke = true;
        UpdatePaintWeight(p);
        canvas.DrawLine(0, -8, 0, -6, p);
        canvas.DrawLine(-4, -6, 4, -6, p);
        canvas.DrawCircle(0, -4, 2, p);
        canvas.DrawLine(0, 8, 0, 6, p);
        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, +2, 5, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        } else if (deviceStatus.IsIntermediate) {
            // Save, rotate by -RotateAngle, then Restore. The slash from (-6, 4) to (6, -4) is
            // drawn with RotateAngle undone, and Restore keeps that rotation away from the later
            // DrawDeviceMarks call.
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-6, 4, 6, -4, p);
            canvas.Restore();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, 0 - 6, 0 + 6, 0 + 6, 0 - 6);
        } else if (deviceStatus.IsOn) {
            canvas.DrawLine(0, -2, 0, 6, p);
        } else {
            canvas.DrawLine(0, 6, 6, -2, p);
        }
        DrawDeviceMarks(canvas, deviceStatus, 0 + 6, 0 + 6, 0 + 6, 0 - 6);
    }

    /// <summary>
    /// The diamond and bars are always stroked, and the state adds a short stroke inside. It is
    /// vertical over (0, ±3) when on, horizontal over (±3, 0) when off, and a diagonal within ±3
    /// with RotateAngle undone when intermediate.
    /// </summary>
    private void PaintDiamondKnifeModusLike(SKCanvas canvas, DeviceStatus deviceStatus) {
        using SKPaint paint = new();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        canvas.DrawLine(0, 0 - 8, 0, 0 - 6, paint);
        canvas.DrawLine(0, 0 + 8, 0, 0 + 6, paint);
        canvas.DrawLine(0 - 6, 0 - 6, 0 + 6, 0 - 6, paint);
        canvas.DrawLine(0 - 6, 0 + 6, 0 + 6, 0 + 6, paint);
        using (SKPath path = new()) {
            path.MoveTo(0 - 6, 0);
            path.LineTo(0, 0 + 6);
            path.LineTo(0 + 6, 0);
            path.LineTo(0, 0 - 6);
            path.Close();
            canvas.DrawPath(path, paint);
        }
        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        } else if (deviceStatus.IsIntermediate) {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);
            canvas.DrawLine(-3, +3, +3, -3, paint);
            canvas.Restore();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, 0 - 6, 0 + 6, 0 + 6, 0 - 6);
        } else if (deviceStatus.IsOn) {
            canvas.DrawLine(0, -3, 0, 3, paint);
        } else {
            canvas.DrawLine(-3, 0, 3, 0, paint);
        }
        DrawDeviceMarks(canvas, deviceStatus, 0 + 6, 0 + 6, 0 + 6, 0 - 6);
    }

    private SettingsSchemeLoadBreakerStyle DetectStyle() {
        if (IsRegimeElement) {
            return Scene.SchemeSettings.SchemeLoadBreakerRegimeStyle;
        }
        return Scene.SchemeSettings.SchemeLoadBreakerStyle;
    }
}
