/*
 * Draws a lead from the top edge at y -8 down to 2, where the earth symbol from Draw is placed.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Earthing : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 12;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;
				Draw.DrawEarth(canvas, 0, 2, paint);
				canvas.DrawLine(0, -8, 0, 2, paint);
			}
		}
	}
}
