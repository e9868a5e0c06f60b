/*
 * Strokes one horizontal line from x -8 to 8, the full Width 16. It uses Draw.ColorProcessDevice
 * rather than the element's Color, so the line does not follow Color.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class PipeConnector : Element, IXyElement
	{
		public override int Width => 16;
		public override int Height => 5;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;



		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			paint.Color = Draw.ColorProcessDevice;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawLine(-8, 0, 8, 0, paint);
		}
	}
}
