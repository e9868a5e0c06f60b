/*
 * Draws a 16×16 switch symbol in one of several styles read from the scene's scheme settings.
 * Paint picks the style, and PaintCertainStyle builds one DeviceStatus from the scene,
 * MainTmStatus, bindings and IsOnByDefault, then dispatches on the style. Five branches draw here:
 * they turn the device state into fills, colours or a knife line, then finish with
 * DrawDeviceMarks. The other styles hand off to a throwaway Breaker or Disconnector, which gets
 * this element's colours, status, default state, rotation, scale and bindings.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

/// <summary>
/// Element that represents the cim:Switch that has a load breaking switching capacity.
/// </summary>
public class LoadBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Fill for the off state in GreenOnRed, for the on state in RedOnGreen, and the stroke colour
    /// for the off state in the Raldeza style.
    /// </summary>
    private static readonly SKColor ColorGreen = new(0, 255, 0);

    /// <summary>
    /// The opposite of green: fill for the on state in GreenOnRed, for the off state in RedOnGreen,
    /// and the on colour in Raldeza.
    /// </summary>
    private static readonly SKColor ColorRed = new(255, 0, 0);

    /// <summary>
    /// Color to use in intermediate state style.
    /// </summary>
    private static readonly SKColor ColorYellow = new(255, 255, 0);

    #region Properties, indexers

    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;
    /// <summary>
    /// Forwarded to DeviceStatus and to every delegate, so all styles share the same default.
    /// </summary>
    public bool IsOnByDefault { get; set; }

    #endregion

    public override void Paint(SKCanvas canvas)
    {
        // The style is reread on each call, so a settings change shows at the next repaint.
        var style = DetectStyle();
        PaintCertainStyle(canvas, style);
    }

    public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeLoadBreakerStyle style)
    {
        // Prepare...
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
        
        // ...and execute!
        switch (style) {
            // Only the branches that draw here use the DeviceStatus; delegate styles rely on the
            // bindings copied into their delegate.
            case SettingsSchemeLoadBreakerStyle.Triangle:
                PaintTriangleStyle(canvas, deviceStatus);
                break;
            // One method serves both colour schemes: the first colour is the off fill and the
            // second is the on fill.
            case SettingsSchemeLoadBreakerStyle.GreenOnRed:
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
            case SettingsSchemeLoadBreakerStyle.RedOnGreen:
                PaintDiamondWithConnectors(canvas, deviceStatus, ColorRed, ColorGreen);
                break;
            case SettingsSchemeLoadBreakerStyle.DiamondKnifeModusLike:
                PaintDiamondKnifeModusLike(canvas, deviceStatus);
                break;
            // CimElements and any unlisted value fall back to drawing a plain Breaker.
            case SettingsSchemeLoadBreakerStyle.CimElements:
            default:
                PaintDefaultStyle(canvas);
                break;
        }
    }

    /// <summary>
    /// A new Breaker is built on every paint, and what appears is whatever Breaker.Paint draws for
    /// it.
    /// </summary>
    private void PaintDefaultStyle(SKCanvas canvas)
    {
        var breaker = new Breaker {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsOnByDefault = this.IsOnByDefault,
            RotateAngle = RotateAngle,
            Scale = Scale
        };
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.Paint(canvas);
    }

    private void PaintKnifeTwoCirclesStyle(SKCanvas canvas)
    {
        var disconnector = new Disconnector {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsOnByDefault = this.IsOnByDefault,
            RotateAngle = RotateAngle,
            Scale = Scale
        };
        Bindings.ForEach(b => disconnector.AddBinding(b));
        // An explicit style is passed here, whereas PaintDefaultStyle calls plain Paint.
        disconnector.PaintCertainStyle(canvas, SettingsSchemeDisconnectorStyle.KnifeTwoCircles);
    }

    /// <summary>
    /// Same hand-off as PaintDefaultStyle, but forced into the breaker's DiamondTransparentRed
    /// style.
    /// </summary>
    private void PaintDiamondTransparentRedStyle(SKCanvas canvas)
    {
        var breaker = new Breaker {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsOnByDefault = this.IsOnByDefault,
            RotateAngle = RotateAngle,
            Scale = Scale
        };
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.PaintCertainStyle(canvas, SettingsSchemeBreakerStyle.DiamondTransparentRed);
    }

    /// <summary>
    /// The outline is always drawn, then the first matching state wins: unreliable mark, failure
    /// mark, or a solid fill when on. Off leaves the triangle empty.
    /// </summary>
    private void PaintTriangleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        
        // Skia's y axis points down, so the flat side is at the top and the apex at (0,8) is at
        // the bottom.
        path.MoveTo(-8, -8);
        path.LineTo(8, -8);
        path.LineTo(0, 8);
        path.Close();

        canvas.DrawPath(path, paint);

        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        } else if (deviceStatus.IsOn) {
            // Refilling the same path with the same paint keeps the fill and the outline
            // identical.
            paint.Style = SKPaintStyle.Fill;
            canvas.DrawPath(path, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8 ,-8);
    }

    /// <summary>
    /// Draws connector bars at y ±8 with a diamond between them whose fill shows the state.
    /// </summary>
    private void PaintDiamondWithConnectors(
        SKCanvas canvas,
        DeviceStatus deviceStatus, 
        SKColor bgColorOff, 
        SKColor bgColorOn)
    {
        using var paint = new SKPaint();

        // Local function to reuse the outline of diamond.
        void DrawOutline()
        {
            // The local function captures paint, so the colour and style set just before each call
            // decide how the diamond is drawn.
            using var path = new SKPath();
            path.MoveTo(-8, 0);
            path.LineTo(0, 8);
            path.LineTo(8, 0);
            path.LineTo(0, -8);
            path.Close();
            canvas.DrawPath(path, paint);
        }

        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        
        // upper and lower connectors
        canvas.DrawLine(-8, -8, 8, -8, paint);
        canvas.DrawLine(-8, 8, 8, 8, paint);
        
        // diamond
        if (deviceStatus.IsUnreliable) {
            // Precedence follows the check order: unreliable, intermediate (yellow whatever
            // colours were passed), malfunction, on, then off. Unreliable and malfunction leave
            // the diamond unfilled.
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        } else if (deviceStatus.IsIntermediate) {
            paint.Color = ColorYellow;
            paint.Style = SKPaintStyle.Fill;
            DrawOutline();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        } else if (deviceStatus.IsOn) {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOn;
            DrawOutline();
        } else {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = bgColorOff;
            DrawOutline();
        }
        // Restores the element colour and stroke mode that the branches changed; otherwise the
        // border would keep the branch's colour and fill mode.
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        DrawOutline();  // Drawn after Fill because content size is same for both

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8 ,-8);
    }

    /// <summary>
    /// Every stroke, connectors included, takes the state colour. IsOn is checked before IsOff, and
    /// the element Color applies when neither holds.
    /// </summary>
    private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        
        if (deviceStatus.IsUnreliable) {
            paint.Color = Draw.ColorUnreliableRaldeza;
        } else if (deviceStatus.IsOn) {
            paint.Color = ColorRed;
        } else if (deviceStatus.IsOff) {
            paint.Color = ColorGreen;
        } else {
            paint.Color = Color;
        }

        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        
        // connectors
        canvas.DrawLine(0, -8, 0, -6, paint);
        // The circle of radius 2 centred at y −4 spans −6 to −2, so it hangs from the bar at −6.
        canvas.DrawLine(-4, -6, 4, -6, paint);
        canvas.DrawCircle(0, -4, 2, paint);
        canvas.DrawLine(0, 8, 0, 6, paint);

        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 2, 5, SKColor.Empty, Draw.ColorUnreliableRaldeza);
        } else if (deviceStatus.IsIntermediate) {
            // line across
            canvas.Save();
            // Cancels a canvas rotation of RotateAngle; Save and Restore confine this to the one
            // line.
            canvas.RotateDegrees(-RotateAngle);  // always "horizontal"
            canvas.DrawLine(-6, 4, 6, -4, paint);
            canvas.Restore();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, -6, 6, 6, -6);
        } else if (deviceStatus.IsOn) {
            // Closed: joins the circle's bottom at y −2 to the lower stub at y 6.
            canvas.DrawLine(0, -2, 0, 6, paint);
        } else {
            // Open: swings from (0,6) to (6,−2), leaving a gap beside the circle.
            canvas.DrawLine(0, 6, 6, -2, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6 ,-6);
    }

    /// <summary>
    /// Same bars and diamond as PaintDiamondWithConnectors but never filled. A short inner line
    /// shows the state: vertical when on, horizontal when off, diagonal when intermediate.
    /// </summary>
    private void PaintDiamondKnifeModusLike(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);
        
        // upper and lower connectors
        canvas.DrawLine(-8, -8, 8, -8, paint);
        canvas.DrawLine(-8, 8, 8, 8, paint);
        
        // diamond
        using (var path = new SKPath()) {
            path.MoveTo(-8, 0);
            path.LineTo(0, 8);
            path.LineTo(8, 0);
            path.LineTo(0, -8);
            path.Close();
            canvas.DrawPath(path, paint);
        }

        if (deviceStatus.IsUnreliable) {
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
        } else if (deviceStatus.IsIntermediate) {
            // line across
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle);  // always "horizontal"
            // Each end has |x|+|y| = 6, which keeps it inside the diamond's 8.
            canvas.DrawLine(-3, 3, 3, -3, paint);
            canvas.Restore();
        } else if (deviceStatus.IsMalfunction) {
            DrawFailureMark(canvas, -8, 8, 8, -8);
        } else if (deviceStatus.IsOn) {
            canvas.DrawLine(0, -3, 0, 3, paint);
        } else {
            canvas.DrawLine(-3, 0, 3, 0, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8 ,-8);
    }

    private SettingsSchemeLoadBreakerStyle DetectStyle()
    {
        return Scene.SchemeSettings.SchemeLoadBreakerStyle;
    }
}
