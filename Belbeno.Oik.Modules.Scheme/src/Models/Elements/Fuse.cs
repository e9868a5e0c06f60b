/*
 * Draws a rectangle centred on the origin via Draw.DrawRectInCenter, with a line through it from y
 * -8 to 8 that spans the full Height of 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Fuse : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 8;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;
				Draw.DrawRectInCenter(canvas, 4, 8, paint);
				canvas.DrawLine(0, -8, 0, 8, paint);
			}
		}
	}
}
