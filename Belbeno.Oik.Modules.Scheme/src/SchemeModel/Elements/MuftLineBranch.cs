/*
 * Strokes, in Color, a diamond with corners at ±6 on both axes. Leads run from its top and bottom
 * corners to y ±8, and a side lead runs from the left corner to x -8.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    public class MuftLineBranch : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;
        public override int Height => 16;
        public override bool IsRotateEnabled => true;
        /// <summary>
        /// Mirroring is enabled here, unlike MuftLineJoint, which draws the same diamond and leads
        /// without the left side lead.
        /// </summary>
        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);
            path.MoveTo(0, -8);
            path.LineTo(0, -6);
            path.LineTo(6, 0);
            path.LineTo(0, 6);
            path.LineTo(-6, 0);
            path.LineTo(0, -6);
            path.MoveTo(0, 6);
            path.LineTo(0, 8);
            path.MoveTo(-6, 0);
            path.LineTo(-8, 0);
            canvas.DrawPath(path, paint);
        }
    }
}
