/*
 * Draws an ellipse filling the box from (0,0) to (X2-X1, Y2-Y1). Its size comes from the
 * coordinates, since Width and Height are 0.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Circle : Element {
		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				// The fill is drawn first so the outline drawn after it stays on top. An empty
				// colour skips that pass.
				if (this.BgColor != SKColor.Empty) {
					paint.Color = this.BgColor;
					paint.IsStroke = false;
					canvas.DrawOval(Util.Rect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
				}
				if (this.Color != SKColor.Empty) {
					paint.Color = this.Color;
					paint.IsStroke = true;
					canvas.DrawOval(Util.Rect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
				}
			}
		}
	}
}
