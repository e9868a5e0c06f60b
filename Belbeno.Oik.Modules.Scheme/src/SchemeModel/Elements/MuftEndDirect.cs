/*
 * Shaped like MuftEnd but in a 12 by 16 box, stroked in Color. A lead runs from y -8 to the apex
 * at (0, -3), the base lies at y 3 spanning x ±5, and the tail from the base midpoint reaches only
 * y 8.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class MuftEndDirect : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 12;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;



		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			path.MoveTo(0, -8);
			path.LineTo(0, -3);
			path.LineTo(5, 3);
			path.LineTo(-5, 3);
			path.LineTo(0, -3);
			path.MoveTo(0, 3);
			path.LineTo(0, 8);
			canvas.DrawPath(path, paint);
		}
	}
}
