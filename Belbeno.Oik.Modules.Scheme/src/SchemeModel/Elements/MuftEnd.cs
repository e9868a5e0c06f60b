/*
 * Strokes, in Color, a lead from y -8 down to a triangle with its apex at (0, -3) and its base
 * from (-5, 2) to (5, 2); that ±5 span matches Width 10. A tail then runs from the base midpoint
 * down to y 16, half of Height 32.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class MuftEnd : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 10;
		public override int Height => 32;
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
			path.LineTo(5, 2);
			path.LineTo(-5, 2);
			path.LineTo(0, -3);
			path.MoveTo(0, 2);
			path.LineTo(0, 16);
			canvas.DrawPath(path, paint);
		}
	}
}
