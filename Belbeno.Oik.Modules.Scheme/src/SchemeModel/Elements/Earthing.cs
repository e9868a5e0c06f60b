/*
 * Paints an earth on a 12x16 element: Draw.DrawEarth is placed at (0, 2), and a lead runs down to
 * it from the top edge at y = -8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Earthing : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 12;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			Draw.DrawEarth(canvas, 0, 2, paint);
			canvas.DrawLine(0, -8, 0, 2, paint);
		}
	}
}
