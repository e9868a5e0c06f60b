/*
 * Like the plain pipe connector, strokes a line across the full Width 16 at y 0 in
 * Draw.ColorProcessDevice. A second, parallel line at y -4 forms the flange.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class PipeConnectorFlanged : Element, IXyElement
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
			canvas.DrawLine(-8, -4, 8, -4, paint);
		}
	}
}
