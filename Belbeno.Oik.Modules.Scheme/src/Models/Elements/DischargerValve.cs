/*
 * Stacks a discharger gap at y -8 above a rectangle spanning x -4..4 from y 0 to 12. Bars at y 4
 * and 8 cross the rectangle, and a lead runs from 12 down to the bottom edge at 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DischargerValve : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 8;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				Draw.DrawDischargerGap(canvas, 0, -8, paint);
				Draw.DrawRect(canvas, -4, 0, 4, 12, paint);
				canvas.DrawLine(-4, 4, 4, 4, paint);
				canvas.DrawLine(-4, 8, 4, 8, paint);
				canvas.DrawLine(0, 12, 0, 16, paint);
			}
		}
	}
}
