/*
 * Draws a V as one open path, from the top corners (-8,-8) and (8,-8) meeting at the origin, the
 * centre of its 16 by 16 box.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class ForkSection : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 16;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				using (var path = new SKPath()) {
					paint.Color = this.Color;
					paint.IsStroke = true;

					path.MoveTo(-8, -8);
					path.LineTo(0, 0);
					path.LineTo(8, -8);
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
