/*
 * Draws a draw-out fuse without any device status, so it looks the same in every state. It has a
 * rectangular body at the centre and one vertical line from y = -19 to 19 through it. Full drawout
 * contacts sit at y = ±24, matching Height 48.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class DrawoutFuse : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width
    {
        get { return 8; }
    }

    public override int Height
    {
        get { return 48; }
    }

    public override bool IsRotateEnabled
    {
        get { return true; }
    }

    public override bool IsMirrorEnabled
    {
        get { return false; }
    }


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;

        UpdatePaintWeight(paint);

        // fuse body
        Draw.DrawRectInCenter(canvas, 4, 8, paint);

        // top line
        canvas.DrawLine(0, -19, 0, 19, paint);

        // top line upper drawout contact
        Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
        // bottom line lower drawout contact
        Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
    }
}
