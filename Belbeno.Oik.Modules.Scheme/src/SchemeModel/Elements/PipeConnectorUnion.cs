/*
 * Strokes one open U-shaped path in Draw.ColorProcessDevice: down the left side from y -4 to 0,
 * across from x -8 to 8, and back up the right side. The path has no Close, so the top stays open.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class PipeConnectorUnion : Element, IXyElement
	{
		public override int Width => 16;
		public override int Height => 5;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;



		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Draw.ColorProcessDevice;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			path.MoveTo(-8, -4);
			path.LineTo(-8, 0);
			path.LineTo(8, 0);
			path.LineTo(8, -4);
			canvas.DrawPath(path, paint);
		}
	}
}
