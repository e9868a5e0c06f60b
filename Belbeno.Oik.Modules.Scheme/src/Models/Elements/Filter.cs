/*
 * Draws a centred square of size 8 from Draw, with two line figures inside it. Rotation and
 * mirroring are both disabled.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Filter : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 16;
		public override int Height => 16;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				using (var path = new SKPath()) {
					paint.Color = this.Color;
					paint.IsStroke = true;

					Draw.DrawSquareInCenter(canvas, 8, paint);

					path.MoveTo(-3, 3);
					path.LineTo(-3, -3);
					// The sweep of 360 − 0.01 degrees gives an almost complete loop. It starts at
					// the top of its square and is joined by a line from (-3,-3).
					path.ArcTo(Util.Square(-3, -1, 2), -90, (float)(360 - 0.01), false);
					path.MoveTo(1, 3);
					path.LineTo(1, -3);
					path.LineTo(5, -3);
					path.LineTo(5, 3);
					canvas.DrawPath(path, paint);

				}
			}
		}
	}
}
