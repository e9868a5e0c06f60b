/*
 * Strokes, in Color, a triangle with its apex at (0, -8) and its base at y 4 spanning x ±14,
 * matching Width 28. Two legs at x ±8 drop from the base to y 8, half of Height 16.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class MuftEndBranch : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 28;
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
			path.LineTo(14, 4);
			path.LineTo(-14, 4);
			path.LineTo(0, -8);
			path.MoveTo(-8, 4);
			path.LineTo(-8, 8);
			path.MoveTo(8, 4);
			path.LineTo(8, 8);
			canvas.DrawPath(path, paint);
		}
	}
}
