/*
 * Draws lines from the top corners (-16,-8) and (16,-8) down to the origin. A MoveTo back to the
 * origin then adds a separate stem straight up to the top edge.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class ForkCablePack : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 32;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				using (var path = new SKPath()) {
					paint.Color = this.Color;
					paint.IsStroke = true;

					path.MoveTo(-16, -8);
					path.LineTo(0, 0);
					path.LineTo(16, -8);
					path.MoveTo(0, 0);
					path.LineTo(0, -8);
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
