/*
 * Draws a 16 by 52 discharger with earthing. It has a rectangle given the sizes 4 and 10, a gap
 * with a downward arrow at the origin, leads from y = ±16 to ±10, and an earth mark hanging below
 * at y = 20.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerCommonWithEarthing : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;
		public override int Height => 52;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			{
				paint.Color = this.Color;
				paint.IsStroke = true;
				this.UpdatePaintWeight(paint);

				Draw.DrawRectInCenter(canvas, 4, 10, paint);
				// This segment runs from y = -10, where the upper lead stops, down to the gap at
				// the origin.
				canvas.DrawLine(0, -10, 0, 0, paint);
				Draw.DrawDischargerGapArrowDown(canvas, 0, 0, paint);
				canvas.DrawLine( 0, -16, 0, -10, paint);
				canvas.DrawLine( 0, 16, 0, 10, paint);

				// The earth lead continues from the lower lead's end at y = 16 down to y = 20,
				// where the earth mark is drawn.
				canvas.DrawLine(0, 16, 0, 20, paint);
				Draw.DrawEarth(canvas, 0, 20, paint);
			}
		}
	}
}
