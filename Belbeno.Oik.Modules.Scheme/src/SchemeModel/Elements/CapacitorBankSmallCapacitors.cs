/*
 * Draws a 24 by 32 capacitor bank centred on the origin in one SKPath, built like the 32-wide
 * bank. A top lead runs from (0, -16) to a fork at (0, -8). From the fork, two branches, each
 * crossed by two short parallel strokes, reach the corners (-12, 12) and (12, 12), and a bottom
 * run joins those corners through plates at x = -2 and x = 2.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class CapacitorBankSmallCapacitors : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 24;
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
				path.LineTo(0, -8);
				path.MoveTo(0, -8);
				path.LineTo(-5, 1);
				path.MoveTo(-7, -1);
				path.LineTo(-3, 3);
				path.MoveTo(-9, 1);
				path.LineTo(-5, 5);
				path.MoveTo(-7, 3);
				path.LineTo(-12, 12);

				// конденсатор с 2 верхними выводами
				path.MoveTo(0, -8);
				// The right branch starts again from the fork at (0, -8) and mirrors the left one
				// with x negated.
				path.LineTo(5, 1);
				path.MoveTo(7, -1);
				path.LineTo(3, 3);
				path.MoveTo(9, 1);
				path.LineTo(5, 5);
				path.MoveTo(7, 3);
				path.LineTo(12, 12);

				// нижний вывод
				path.MoveTo(-12, 12);
				path.LineTo(-2, 12);
				// These plates span y = 9 to 15, shorter than the 8 to 16 used by the 32-wide
				// bank.
				path.MoveTo(-2, 9);
				path.LineTo(-2, 15);
				path.MoveTo(2, 9);
				path.LineTo(2, 15);
				path.MoveTo(2, 12);
				path.LineTo(12, 12);

				canvas.DrawPath(path, paint);
			}
		}
	}
}
