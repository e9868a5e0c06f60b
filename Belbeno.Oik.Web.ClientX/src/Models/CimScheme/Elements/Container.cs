/*
 * Paints a container as a closed outline built by PrepareRelativePath, filled with BgColor and
 * then outlined with Color. Each layer is skipped when its color is the default value, so a
 * container can be fill-only, outline-only or not drawn at all. An invalid container paints
 * nothing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Container : XyComplexElement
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
                var path = new SKPath()
            )
            {
                using (
                    var pen = new SKPaint()
                )
                {
                    PrepareRelativePath(
                        path,
                        includeX1Y1: false
                    );
                    // Closing joins the last point back to the first, so the outline has no open
                    // side and the fill covers the whole shape.
                    path.Close();
                    if (
                        BgColor != default
                    )
                    {
                        pen.Color = BgColor;
                        pen.IsStroke = false;
                        canvas.DrawPath(
                            path,
                            pen
                        );
                    }
                    // The outline is drawn after the fill so it stays on top. UpdatePaintWeight is
                    // not called here, so the stroke keeps the new SKPaint's own width.
                    if (
                        Color != default
                    )
                    {
                        pen.Color = Color;
                        pen.IsStroke = true;
                        canvas.DrawPath(
                            path,
                            pen
                        );
                    }
                }
            }
        }
    }
}
