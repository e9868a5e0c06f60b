/*
 * Draws a process line whose shape comes from PrepareRelativePath instead of fixed coordinates.
 * Its size properties are zero, and rotation and mirroring are off.
 */
using AppBaseNs.DataPresentation;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

/// <summary>
/// Pipe line (контур ТСП).
/// </summary>
public class PipeLine : XyComplexElement
{
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        // An element whose IsValid is false draws nothing at all.
        if (IsValid == false) {
            return;
        }

        using (SKPaint paint = new())
        using (SKPath path = new())
        {
            // The colour is fixed to Draw.ColorProcessDevice, not the element Color.
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            PrepareRelativePath(path, false);
            canvas.DrawPath(path, paint);
        }
    }
}
