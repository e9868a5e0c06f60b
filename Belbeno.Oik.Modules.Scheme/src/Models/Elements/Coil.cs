/*
 * Draws a winding symbol centred on the origin. It runs along y from -16 to 16, which matches its
 * Height of 32.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Coil : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 6;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint())
			using (var path = new SKPath()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				path.MoveTo(0, -16);
				path.LineTo(0, -12);
				// There are four half arcs, with centres stepping by 6 from y -9 to 9. Each starts
				// at the top of its square (-90 degrees) and sweeps 180 degrees. With forceMoveTo
				// false, each arc is joined to the previous point by a line.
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
