/*
 * Draws an OvervoltageSuppressor with an earth symbol below it, over a 16×44 box.
 */
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class OvervoltageSuppressor1WithEarthing : Element, IXyElement, IDependableOnTopologyElement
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
            
            // The new suppressor gets only Scene and Color and paints with its own paint. The
            // paint here is used only for the lines drawn after it.
            new Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements.OvervoltageSuppressor() {
                Scene = Scene,
                Color = Color
            }.Paint(canvas);
            // Extends the suppressor's bottom lead from y 16 to 20, where the earth symbol is
            // placed.
            canvas.DrawLine(0, +16, 0, +20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
