/*
 * Draws a pipe line as a stroked path in the process device colour. The shape comes entirely from
 * the path that PrepareRelativePath fills, with no fixed symbol size (Width and Height are 0), and
 * it neither rotates nor mirrors.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    public class PipeLine : XyComplexElement
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            // An invalid element is skipped before any paint or path objects are created.
            if (!IsValid) return;
            using var paint = new SKPaint();
            using var path = new SKPath();
            paint.Color = Draw.ColorProcessDevice;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            PrepareRelativePath(path);
            canvas.DrawPath(path, paint);
        }

        #endregion
    }
}
