/*
 * Draws an 8 by 16 tube discharger: the full discharger gap at the origin, then a rectangle given
 * the sizes 4 and 8 drawn over it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerTube : Element, IXyElement, IDependableOnTopologyElement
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
				Draw.DrawDischargerGap(canvas, 0, 0, paint);
				// These two calls differ from DischargerCommon only in using the full gap helper
				// instead of the half-gap one.
				Draw.DrawRectInCenter(canvas, 4, 8, paint);
			}
		}
	}
}
