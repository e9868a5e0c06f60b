/*
 * Draws a polyline along the element's relative path in its colour. The stroke width and
 * line-style pattern are derived from Weight and the current scheme scale, so they change with the
 * zoom. Paint draws nothing when the element is not valid.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Line : XyComplexElement
{
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public byte Weight { get; set; }
    public Modus.LineStyle Style { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        if (!IsValid)
            return;
        using (var paint = new SKPaint())
        using (var path = new SKPath())
        {
            paint.IsStroke = true;
            paint.Color = Color;
            // The scaled weight is Weight × SchemeCurrentScale; for example, weight 2 at scale 1.5
            // gives 3.
            Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);
            Draw.SetPathEffect(paint, Style, Weight * Scene.SchemeCurrentScale);
            PrepareRelativePath(path, false);
            canvas.DrawPath(path, paint);
        }
    }
}
