/*
 * Paints a generator on a 32x32 element: a circle of radius 13, a lead up to y = -19, and an inner
 * wave of two arcs that is turned by -RotateAngle after the circle and lead are drawn.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Generator : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 32;
		public override int Height => 32;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();
			using SKPath path = new SKPath();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			canvas.DrawCircle(0, 0, 13, paint);
			canvas.DrawLine(0, -13, 0, -19, paint);

			canvas.RotateDegrees(-RotateAngle);

			// The first arc ends at -150 - 210 = -360, which is angle 0 on the left square, point
			// (0, 0). The second arc starts at angle 180 on the right square, also (0, 0), so the
			// wave is one continuous stroke.
			path.ArcTo(Util.Square(-3, 0, 3), -150, -210, forceMoveTo: false);
			path.ArcTo(Util.Square(3, 0, 3), -180, 210, forceMoveTo: false);

			canvas.DrawPath(path, paint);
		}
	}
}
