/*
 * Draws a 14x14 octagonal key. An outer octagon at ±7 is filled in the border colour and edged in
 * grey, then an inner octagon at ±6 is filled according to the device state, followed by device
 * marks. Only unreliability and on/off are checked. IsMalfunction is not read, so a malfunctioning
 * key still paints according to IsOn.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
public class ButtonKey : Element, IXyElement, IDeviceElement
{
    public override int Width => 14;
    public override int Height => 14;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;
    public bool IsOnByDefault { get; set; }
    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        using var path = new SKPath();
        using var paint = new SKPaint();
        using var paintBorder = new SKPaint();

        paintBorder.IsStroke = true;
        paintBorder.Color = new SKColor(153, 153, 153);

        paint.IsStroke = false;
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

        canvas.DrawPath(path, paint);
        canvas.DrawPath(path, paintBorder);

        // Reset reuses the same path object for the inner face, which is one unit smaller on each
        // side.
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

        // Unreliable fills the face flat and sizes the mark to the face's half-width of 6.
        if (deviceStatus.IsUnreliable)
        {
            paint.Color = Draw.ColorUnreliable;
            canvas.DrawPath(path, paint);
            DrawUnreliableMark(
                canvas,
                deviceStatus,
                0,
                0,
                6);
        }
        else if (deviceStatus.IsOn)
        {
            // The gradient runs along the diagonal from (-6,-6) to (6,6). The inner octagon
            // projects onto it only between t=0.125, at (-6,-3), and t=0.875, at (6,3), so the
            // Repeat tile mode never takes effect inside the face.
            paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(-6, -6),
                        new SKPoint(6, 6),
                        new[]
                        {
                            new SKColor(32, 32, 32),
                            Color,
                        },
                        new[]
                        {
                            0f,
                            .9f,
                        },
                        SKShaderTileMode.Repeat);
            canvas.DrawPath(path, paint);
        }
        else
        {
            // Off runs from the element colour to white, which is lighter than the on look, where
            // shading goes from near-black to the element colour.
            paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(-6, -6),
                        new SKPoint(6, 6),
                        new[]
                        {
                            Color,
                            SKColors.White,
                        },
                        new[]
                        {
                            .1f,
                            1f
                        },
                        SKShaderTileMode.Repeat);

            canvas.DrawPath(path, paint);
        }

        // Extents of 7 match half of Width and Height.
        DrawDeviceMarks(canvas, deviceStatus, 7, 7, 7, -7);
    }
}
