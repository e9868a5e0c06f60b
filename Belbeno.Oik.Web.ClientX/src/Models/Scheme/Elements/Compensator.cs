/*
 * Draws a rotatable compensator: a radius-13 circle with a lead up to y=-19, and two horizontal
 * bars inside it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Compensator : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawCircle(0, 0, 13, paint);
        canvas.DrawLine(0, -13, 0, -19, paint);

        // Rotating back by RotateAngle keeps the inner bars horizontal when the canvas is turned
        // by that angle, while the circle and lead turn with it.
        canvas.RotateDegrees(-RotateAngle);

        canvas.DrawLine(-5, -2, 5, -2, paint);
        canvas.DrawLine(-5, 2, 5, 2, paint);
    }
}
