/*
 * Paints a spark-gap discharger, a coil and an earth symbol, stacked down the vertical axis with
 * one stroke paint that takes the element colour and line weight. The element can be rotated but
 * not mirrored.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Искровой разрядник с дугогасительной катушкой и землёй
/// </summary>
public class DischargerArcWithEarthing: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    public override int Height => 52;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            
            Draw.DrawDischargerGap(canvas, 0, -8, paint);

            using (var path = new SKPath())
            {
                path.MoveTo(0, 0);
                // Each ArcTo starts at -90 degrees, the top of its oval, and sweeps 180 clockwise
                // round the right side to the bottom. The three joined arcs form the coil bumps,
                // and the line to y 16 leads into the earth lead.
                path.ArcTo(Util.Square(0, 2.5f, 2.5f), -90, 180, false);
                path.ArcTo(Util.Square(0, 7.5f, 2.5f), -90, 180, false);
                path.ArcTo(Util.Square(0, 12.5f, 2.5f), -90, 180, false);
                path.LineTo(0, 16);
                canvas.DrawPath(path, paint);
            }

            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
