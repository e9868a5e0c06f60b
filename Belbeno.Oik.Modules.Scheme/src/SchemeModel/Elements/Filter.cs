/*
 * Paints a fixed-orientation 16x16 symbol: a square outline with two small glyphs inside, drawn as
 * one path.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Filter : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 16;

		public override bool IsRotateEnabled => false;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			Draw.DrawSquareInCenter(canvas, 8, paint);

			using SKPath path = new SKPath();
			path.MoveTo(-3, 3);
			path.LineTo(-3, -3);
			// Starts at angle -90 on the square around (-3, -1) of size 2, which is (-3, -3),
			// where the previous line ends. A sweep just short of 360 degrees closes the loop
			// almost fully.
			path.ArcTo(Util.Square(-3, -1, 2), -90, 359.99F, forceMoveTo: false);
			path.MoveTo(1, 3);
			path.LineTo(1, -3);
			path.LineTo(5, -3);
			path.LineTo(5, 3);

			canvas.DrawPath(path, paint);
		}
	}
}
