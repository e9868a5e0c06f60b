/*
 * Draws the same suppressor, lead and earth symbol as the single-bar variant, plus two short
 * horizontal bars across the body.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class OvervoltageSuppressor2WithEarthing : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    
    public override int Height => 44;
    
    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            // Only Scene and Color are passed on; the nested element paints with its own paint
            // object.
            new Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements.OvervoltageSuppressor() {
                Scene = Scene,
                Color = Color
            }.Paint(canvas);
            canvas.DrawLine(0, +16, 0, +20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
            // The bars span x ±4 at y ±5 and are drawn after the suppressor, so they lie on top of
            // it.
            canvas.DrawLine(-4, -5, +4, -5, paint);
            canvas.DrawLine(-4, +5, +4, +5, paint);
        }
    }
}
