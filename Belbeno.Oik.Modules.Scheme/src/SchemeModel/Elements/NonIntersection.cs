/*
 * Strokes, in Color, a horizontal line from x -8 to 8 that hops over a crossing through a
 * half-circle arc.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class NonIntersection : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => true;

		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			path.MoveTo(-8, 0);
			path.LineTo(-3, 0);
			// A start of -180° with a sweep of +180° runs through 270°, so the hump bulges toward
			// negative y. LineTo then continues from the arc's end to x 8.
			path.ArcTo(Util.SquareInCenter(3), -180, 180, false);
			path.LineTo(8, 0);
			canvas.DrawPath(path, paint);
		}
	}
}
