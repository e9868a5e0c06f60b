/*
 * Paints a communication line as one open stroked path from PrepareRelativePath, in the element's
 * Color with its weight and line style applied to the pen; an invalid element paints nothing. The
 * painting steps are the same as CableLine's.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class CommunicationLine : XyComplexElement, IDependableOnTopologyElement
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
                    UpdatePaintStyle(
                        pen
                    );
                    // includeX1Y1: false is passed here, as in the other line elements. The path
                    // is stroked open, without Close.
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
