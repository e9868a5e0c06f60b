/*
 * Draws a circle of radius 13 with a lead up to y -19, and a wave of two arcs inside the circle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Generator : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 32;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint())
			using (var path = new SKPath()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				canvas.DrawCircle(0, 0, 13, paint);
				canvas.DrawLine(0, -13, 0, -19, paint);
				// The counter-rotation is applied before the arcs. On a canvas turned by the
				// element's angle, the wave keeps its screen orientation while the circle and lead
				// turn.
				canvas.RotateDegrees((float)-this.RotateAngle);
				// The path is still empty, so this arc starts it. The next ArcTo joins on with a
				// line from this arc's end.
				path.ArcTo(Util.Square(-3, 0, 3), -150, -210, false);
				path.ArcTo(Util.Square(3, 0, 3), -180, 210, false);
				canvas.DrawPath(path, paint);
			}
		}
	}
}
