/*
 * Draws a 16 by 16 current transformer: a circle of radius 4 at the origin, leads up and down to y
 * = ±8, and two short ticks at y = ±2 on the +x side.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class CurrentTransformer : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => true;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			{
				paint.Color = this.Color;
				paint.IsStroke = true;
				this.UpdatePaintWeight(paint);

				canvas.DrawCircle(0, 0, 4, paint);
				canvas.DrawLine(0, -4, 0, -8, paint);
				canvas.DrawLine(0, 4, 0, 8, paint);
				// The ticks make the symbol differ between its left and right sides, and this
				// element sets IsMirrorEnabled to true.
				canvas.DrawLine(4, -2, 7, -2, paint);
				canvas.DrawLine(4, 2, 7, 2, paint);
			}
		}
	}
}
