/*
 * Draws a circle of radius 4 with leads out to y ±8, half its Height of 16. Two ticks at y ±2 run
 * from x 4 to 7, just right of the circle. This element allows mirroring as well as rotation.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class CurrentTransformer : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 16;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => true;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint())
			using (var path = new SKPath()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				canvas.DrawCircle(0, 0, 4, paint);
				canvas.DrawLine(0, -4, 0, -8, paint);
				canvas.DrawLine(0, 4, 0, 8, paint);
				canvas.DrawLine(4, -2, 7, -2, paint);
				canvas.DrawLine(4, 2, 7, 2, paint);
			}
		}
	}
}
