/*
 * Draws discharger gaps at y -8 and 8 over a rectangle spanning x -4..4 from y 0 to 16. A lead
 * runs from 16 to 20, where the earth symbol is attached.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DischargerWithEarthing : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 16;
		public override int Height => 52;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;

				Draw.DrawDischargerGap(canvas, 0, -8, paint);
				Draw.DrawDischargerGap(canvas, 0, 8, paint);
				Draw.DrawRect(canvas, -4, 0, 4, 16, paint);
				canvas.DrawLine(0, 16, 0, 20, paint);
				Draw.DrawEarth(canvas, 0, 20, paint);
			}
		}
	}
}
