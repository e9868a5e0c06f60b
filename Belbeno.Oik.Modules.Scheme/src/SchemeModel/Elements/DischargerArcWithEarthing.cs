/*
 * Draws a 16 by 52 symbol stacked down the vertical axis. From top to bottom it has a discharger
 * gap placed at (0, -8), a coil of three turns from y = 0 to 16, a short lead to y = 20, and an
 * earth mark at that point.
 */
using System.Diagnostics.CodeAnalysis;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerArcWithEarthing : Element, IXyElement, IDependableOnTopologyElement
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

				Draw.DrawDischargerGap(canvas, 0, -8, paint);

				// The coil uses its own SKPath, which is disposed right after drawing. Each ArcTo
				// passes false for forceMoveTo, so the turns built at y 2.5, 7.5 and 12.5 join
				// into one stroke starting at (0, 0).
				using (var path = new SKPath())
				{
					path.MoveTo(0, 0);
					path.ArcTo(Util.Square(0, 2.5f, 2.5f), -90f, 180f, false);
					path.ArcTo(Util.Square(0, 7.5f, 2.5f), -90f, 180f, false);
					path.ArcTo(Util.Square(0, 12.5f, 2.5f), -90f, 180f, false);
					path.LineTo(0, 16);
					canvas.DrawPath(path, paint);
				}

				// The lead starts where the coil ends, at y = 16, and the earth mark is drawn at
				// its lower end.
				canvas.DrawLine(0, 16, 0, 20, paint);
				Draw.DrawEarth(canvas, 0, 20, paint);
			}
		}
	}
}
