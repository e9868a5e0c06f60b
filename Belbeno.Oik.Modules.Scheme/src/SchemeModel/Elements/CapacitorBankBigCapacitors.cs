/*
 * Draws a 32 by 32 capacitor bank centred on the origin, with every point inside -16..16 on both
 * axes. All strokes go into one SKPath that is drawn once. Two slanted branches leave the top
 * point (0, -16) for the bottom corners (-16, 12) and (16, 12), and each branch is crossed by two
 * short parallel strokes. A bottom run joins the two corners through a pair of plates.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class CapacitorBankBigCapacitors : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 32;
		public override int Height => 32;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var path = new SKPath())
			using (var paint = new SKPaint())
			{
				paint.Color = this.Color;
				paint.IsStroke = true;
				this.UpdatePaintWeight(paint);

				// конденсатор с 2 верхними выводами
				path.MoveTo(0, -16);
				path.LineTo(0, -16);
				path.MoveTo(0, -16);
				path.LineTo(-7, -3);
				path.MoveTo(-9, -5);
				path.LineTo(-5, -1);
				path.MoveTo(-11, -3);
				path.LineTo(-7, 1);
				path.MoveTo(-9, -1);
				path.LineTo(-16, 12);

				// конденсатор с 2 верхними выводами
				path.MoveTo(0, -16);
				// The right branch mirrors the left one with x negated, e.g. (-7, -3) becomes (7,
				// -3).
				path.LineTo(7, -3);
				path.MoveTo(9, -5);
				path.LineTo(5, -1);
				path.MoveTo(11, -3);
				path.LineTo(7, 1);
				path.MoveTo(9, -1);
				path.LineTo(16, 12);

				// нижний вывод
				path.MoveTo(-16, 12);
				path.LineTo(-2, 12);
				// The bottom plates stand at x = -2 and x = 2 from y = 8 to 16. The horizontal
				// runs stop at them, leaving a 4-unit gap between the plates.
				path.MoveTo(-2, 8);
				path.LineTo(-2, 16);
				path.MoveTo(2, 8);
				path.LineTo(2, 16);
				path.MoveTo(2, 12);
				path.LineTo(16, 12);

				canvas.DrawPath(path, paint);
			}
		}
	}
}
