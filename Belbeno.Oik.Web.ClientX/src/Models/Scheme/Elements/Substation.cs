/*
 * Draws a substation as a circle of radius 16: a fill in the background color, then an outline in
 * the line color at the set weight. A zero color skips its layer, so if both are zero nothing is
 * drawn.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Подстанция
/// </summary>
public class Substation : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

    public override int Height => 32;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public byte Weight { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();

        if (BgColor != 0)
        {
            paint.Color = BgColor;
            paint.IsStroke = false;
            canvas.DrawCircle(0, 0, 16, paint);
        }

        if (Color != 0)
        {
            paint.Color = Color;
            paint.IsStroke = true;
            // Weight is passed both unscaled and scaled by the current scheme scale, as in the
            // backing rectangle.
            Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
            canvas.DrawCircle(0, 0, 16, paint);
        }
    }
}
