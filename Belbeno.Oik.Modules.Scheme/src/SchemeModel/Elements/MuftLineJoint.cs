/*
 * Strokes, in Color, a diamond with corners at ±6 on both axes inside a 12 by 16 box. Leads run
 * from its top and bottom corners out to y ±8, half of Height 16.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class MuftLineJoint : Element, IXyElement, IDependableOnTopologyElement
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
			path.LineTo(0, -6);
			path.LineTo(6, 0);
			path.LineTo(0, 6);
			path.LineTo(-6, 0);
			path.LineTo(0, -6);
			path.MoveTo(0, 6);
			path.LineTo(0, 8);
			canvas.DrawPath(path, paint);
		}
	}
}
