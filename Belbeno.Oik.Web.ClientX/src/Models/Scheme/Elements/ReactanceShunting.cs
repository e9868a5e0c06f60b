/*
 * Draws a shunt reactor by painting a temporary Reactance with this element's scene and color,
 * then adding an earth symbol at the coil's lower lead end (0, 16).
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Катушка продольной компенсации (на землю)
/// </summary>
public class ReactanceShunting : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;
    public override int Height => 44;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // Only Scene and Color are passed on, so the inner coil draws in the canvas's current
        // transform.
        var reactance = new Reactance
        {
            Scene = Scene,
            Color = Color
        };
        reactance.Paint(canvas);

        Draw.DrawEarth(canvas, 0, 16, paint);
    }
}
