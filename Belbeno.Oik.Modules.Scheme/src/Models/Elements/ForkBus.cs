/*
 * Draws two uprights at x ±24, from the top edge at y -32 down to -16, joined by a crossbar. A
 * stem runs from the crossbar's middle down to the origin, and nothing is drawn below y 0.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class ForkBus : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 48;
		public override int Height => 64;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				using (var path = new SKPath()) {
					paint.Color = this.Color;
					paint.IsStroke = true;

					path.MoveTo(-24, -32);
					path.LineTo(-24, -16);
					path.LineTo(24, -16);
					path.LineTo(24, -32);
					path.MoveTo(0, -16);
					path.LineTo(0, 0);
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
