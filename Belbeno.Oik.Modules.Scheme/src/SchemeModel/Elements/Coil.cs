/*
 * Draws a 6 by 32 coil as one continuous path that runs along the vertical axis from (0, -16) to
 * (0, 16).
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Coil : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 6;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			using (var path = new SKPath())
			{
				paint.Color = this.Color;
				paint.IsStroke = true;
				this.UpdatePaintWeight(paint);

				path.MoveTo(0, -16);
				path.LineTo(0, -12);
				// Each ArcTo with start -90 and sweep 180 is a half turn. Passing false for
				// forceMoveTo joins each arc to the current point with a straight segment, so the
				// top lead, the four turns built at y -9, -3, 3 and 9, and the bottom lead form
				// one unbroken stroke.
				path.ArcTo(Util.Square(0, -9, 3), -90, 180, false);
				path.ArcTo(Util.Square(0, -3, 3), -90, 180, false);
				path.ArcTo(Util.Square(0, 3, 3), -90, 180, false);
				path.ArcTo(Util.Square(0, 9, 3), -90, 180, false);
				path.LineTo(0, 16);

				canvas.DrawPath(path, paint);
			}
		}
	}
}
