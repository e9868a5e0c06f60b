/*
 * Paints a fuse on an 8x16 element: a rectangle centred on the origin, crossed by a vertical line
 * spanning the full height from y = -8 to 8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Fuse : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 8;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			Draw.DrawRectInCenter(canvas, 4, 8, paint);
			canvas.DrawLine(0, -8, 0, 8, paint);
		}
	}
}
