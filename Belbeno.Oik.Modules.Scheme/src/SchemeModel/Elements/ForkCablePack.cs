/*
 * Paints a 32x16 fork as one path: arms from the top corners (±16, -8) meet at the origin, and a
 * stem runs back up to the top edge, so nothing lies below y = 0.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class ForkCablePack : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 32;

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

			path.MoveTo(-16, -8);
			path.LineTo(0, 0);
			path.LineTo(16, -8);
			path.MoveTo(0, 0);
			path.LineTo(0, -8);

			canvas.DrawPath(path, paint);
		}
	}
}
