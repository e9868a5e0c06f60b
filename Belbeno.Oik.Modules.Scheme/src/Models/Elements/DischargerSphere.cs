/*
 * Draws two circles of radius 2 at y ±4, leaving a gap from -2 to 2. Leads run from the box edges
 * at y ±8 to the circles at ±6.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DischargerSphere : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 4;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				canvas.DrawCircle(0, -4, 2, paint);
				canvas.DrawCircle(0, 4, 2, paint);
				canvas.DrawLine(0, -8, 0, -6, paint);
				canvas.DrawLine(0, 8, 0, 6, paint);
			}
		}
	}
}
