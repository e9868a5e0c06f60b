/*
 * Draws a circle of radius 13 at the origin, a lead up to y -19, and two short horizontal bars
 * inside the circle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Compensator : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 32;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				canvas.DrawCircle(0, 0, 13, paint);
				canvas.DrawLine(0, -13, 0, -19, paint);
				// The counter-rotation comes after the circle and lead are drawn. On a canvas
				// turned by RotateAngle, this keeps the two bars at their screen orientation.
				canvas.RotateDegrees((float)-this.RotateAngle);
				canvas.DrawLine(-5, -2, 5, -2, paint);
				canvas.DrawLine(-5, 2, 5, 2, paint);
			}
		}
	}
}
