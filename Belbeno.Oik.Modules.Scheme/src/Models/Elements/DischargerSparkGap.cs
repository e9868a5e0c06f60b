/*
 * Draws only the shared discharger gap shape from Draw, centred on the origin, as an outline in
 * the element's colour.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DischargerSparkGap : Element, IXyElement, IDependableOnTopologyElement {
		public override int Width => 6;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.IsStroke = true;
				Draw.DrawDischargerGap(canvas, 0, 0, paint);
			}
		}
	}
}
