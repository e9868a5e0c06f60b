/*
 * Strokes, in Color, a downward triangle with top corners at (±14, -14) and its apex at (0, 14)
 * inside a 32-unit square, plus a lead from the top edge's midpoint up to y -21.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Mtp : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 32;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;



		public override void Paint(SKCanvas canvas)
		{
			using var path = new SKPath();
			using var paint = new SKPaint();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			path.MoveTo(-14, -14);
			path.LineTo(0, 14);
			path.LineTo(14, -14);
			path.Close();
			path.MoveTo(0, -14);
			path.LineTo(0, -21);
			canvas.DrawPath(path, paint);
		}
	}
}
