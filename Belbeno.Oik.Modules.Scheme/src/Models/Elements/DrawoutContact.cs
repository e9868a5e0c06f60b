/*
 * Draws a lead from the top edge at y -8 down to 3. It ends in a single downward draw-out contact
 * placed at y 8, the bottom edge.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DrawoutContact : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 8;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;
				canvas.DrawLine(0, -8, 0, 3, paint);
				Draw.DrawDrawoutContact(canvas, 0, 8, Util.DrawoutContacts.Down, paint);
			}
		}
	}
}
