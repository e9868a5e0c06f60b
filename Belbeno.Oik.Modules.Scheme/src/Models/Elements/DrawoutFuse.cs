/*
 * Draws a fuse body centred on the origin, with one line from y -19 to 19 through it. Draw-out
 * contacts face up and down at ±24. It reads no status, so its drawing never changes.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DrawoutFuse : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 8;
		public override int Height => 48;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;
				Draw.DrawRectInCenter(canvas, 4, 8, paint);
				canvas.DrawLine(0, -19, 0, 19, paint);
				Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up, paint);
				Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down, paint);
			}
		}
	}
}
