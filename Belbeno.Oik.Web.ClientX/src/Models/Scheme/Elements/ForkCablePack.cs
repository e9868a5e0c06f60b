/*
 * Draws a fork onto a cable pack. Two diagonals from the top corners (-16, -8) and (16, -8) meet
 * at the centre, and a stem rises from the centre back to y = -8. Only the part of the 32 by 16
 * box above y = 0 is used.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Развилка на пакет кабелей
    /// </summary>
    public class ForkCablePack : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                using (var path = new SKPath())
                {
                    UpdatePaintWeight(paint);

                    path.MoveTo(-16, -8);
                    path.LineTo(0, 0);
                    path.LineTo(16, -8);

                    // The stem restarts at the centre so it is not joined to the end of the right
                    // diagonal.
                    path.MoveTo(0, 0);
                    path.LineTo(0, -8);

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
