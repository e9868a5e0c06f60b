/*
 * Draws an 8 by 16 discharger from two shared helpers using the same paint: a half discharger gap
 * at the origin, then a rectangle given the sizes 4 and 8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerCommon : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 8;
		public override int Height => 16;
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
				Draw.DrawHalfDischargerGap(canvas, 0, 0, paint);
				// The rectangle is drawn after the gap, so it lies over the gap where the two
				// overlap.
				Draw.DrawRectInCenter(canvas, 4, 8, paint);
			}
		}
	}
}
