/*
 * Paints a V on a 16x16 element: two strokes from the top corners (±8, -8) meet at the origin,
 * leaving the lower half empty.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class ForkSection : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();
			using SKPath path = new SKPath();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			path.MoveTo(-8, -8);
			path.LineTo(0, 0);
			path.LineTo(8, -8);

			canvas.DrawPath(path, paint);
		}
	}
}
