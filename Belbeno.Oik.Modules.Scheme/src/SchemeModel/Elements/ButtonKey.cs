/*
 * Draws a small octagonal key whose inner face shows the device state read through DeviceStatus,
 * which is built from the scene, the main status signal, the bindings and DefaultState. An outer
 * octagon of half-size 7, matching the 14x14 size, is filled with the default border color and
 * outlined in grey. An inner octagon of half-size 6 is then filled with the unreliable color and
 * mark, an on gradient or an off gradient. Device marks come last, with the outer half-size 7 as
 * their arguments.
 */
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class ButtonKey : Element, IXyElement, IDeviceElement
{
    public override int Width => 14;

    public override int Height => 14;

    public override bool IsRotateEnabled => default;

    public override bool IsMirrorEnabled => default;

    #region Overrides of Element

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus,
            Bindings, DefaultState, default);
        using var path = new SKPath();
        using var paint = new SKPaint();
        using var paintBg = new SKPaint();
        paintBg.IsStroke = true;
        paintBg.Color = new SKColor(153, 153, 153);
        paint.IsStroke = default;
        paint.Color = Draw.ColorDefaultBorder;
        path.MoveTo(3, -7);
        path.LineTo(7, -3);
        path.LineTo(7, 3);
        path.LineTo(3, 7);
        path.LineTo(-3, 7);
        path.LineTo(-7, 3);
        path.LineTo(-7, -3);
        path.LineTo(-3, -7);
        path.Close();
        // Fill first, then the grey outline, so the outline stays visible over the edge of the
        // fill.
        canvas.DrawPath(path, paint);
        canvas.DrawPath(path, paintBg);
        // Reset clears the outer octagon so the same path object can hold the inner one.
        path.Reset();
        path.MoveTo(3, -6);
        path.LineTo(6, -3);
        path.LineTo(6, 3);
        path.LineTo(3, 6);
        path.LineTo(-3, 6);
        path.LineTo(-6, 3);
        path.LineTo(-6, -3);
        path.LineTo(-3, -6);
        path.Close();
        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawPath(path, paint);
            DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
        }
        else if (deviceStatus.IsOn)
        {
            // The gradient runs along the diagonal from (-6,-6) to (6,6), where t = (x+y+12)/24.
            // The inner octagon's extreme points (6,3) and (-6,-3) give t 0.875 and 0.125, so the
            // whole face lies between the stops and Repeat never wraps inside it. When on, the
            // face is darkest at the upper left and close to the element Color at the lower right.
            paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-6, -6), new SKPoint(6, 6),
                new SKColor[] { new(32, 32, 32), Color }, new[] { 0f, 0.9f }, SKShaderTileMode.Repeat);
            canvas.DrawPath(path, paint);
        }
        else
        {
            // When off, the gradient goes from Color at 0.1 to white at 1, so the lower right of
            // the face is the lightest part.
            paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-6, -6), new SKPoint(6, 6),
                new SKColor[] { Color, SKColors.White }, new[] { 0.1f, 1 }, SKShaderTileMode.Repeat);
            canvas.DrawPath(path, paint);
        }

        DrawDeviceMarks(canvas, deviceStatus, 7, 7, 7, -7);
    }

    #endregion

    #region Implementation of IDeviceElement

    public byte DefaultState { get; set; }

    #endregion
}
