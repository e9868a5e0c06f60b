/*
 * Strokes two vertical lines at x ±4, running the full Height 16 from y -8 to 8. They use
 * Draw.ColorProcessDevice instead of the element's Color, and Width 9 spans them.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class PipeConnectorMuft : Element, IXyElement
	{
		public override int Width => 9;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			paint.Color = Draw.ColorProcessDevice;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawLine(-4, -8, -4, 8, paint);
			canvas.DrawLine(4, -8, 4, 8, paint);
		}
	}
}
