/*
 * Paints a cable line as one open stroked path built by PrepareRelativePath, using the element's
 * Color, weight and line style; an invalid element paints nothing. Size is zero and rotation and
 * mirroring are off, because the shape comes from the relative path and not from a fixed symbol.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CableLine : XyComplexElement, IDependableOnTopologyElement
    {
        public override int Width => 0;
        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(
            SKCanvas canvas
        )
        {
            if (
                !IsValid
            )
            {
                return;
            }

            using (
                var pen = new SKPaint()
            )
            {
                using (
                    var path = new SKPath()
                )
                {
                    pen.IsStroke = true;
                    pen.Color = Color;
                    UpdatePaintWeight(
                        pen
                    );
                    // Unlike BusBar, this line also passes the pen through UpdatePaintStyle before
                    // the path is stroked.
                    UpdatePaintStyle(
                        pen
                    );
                    PrepareRelativePath(
                        path,
                        includeX1Y1: false
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                }
            }
        }
    }
}
