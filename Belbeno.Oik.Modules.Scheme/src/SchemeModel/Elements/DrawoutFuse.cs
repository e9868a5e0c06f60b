/*
 * Paints a fuse between two drawout contacts on an 8x48 element centred on its origin. The body
 * and a vertical line span ±19, and the contacts sit on the top and bottom edges at ±24.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DrawoutFuse : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 8;

		public override int Height => 48;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			Draw.DrawRectInCenter(canvas, 4, 8, paint);
			canvas.DrawLine(0, -19, 0, 19, paint);

			Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
			Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
		}
	}
}
