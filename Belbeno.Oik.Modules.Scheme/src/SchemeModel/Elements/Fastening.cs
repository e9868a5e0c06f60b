/*
 * Paints one half-circle arc on a 16x8 element that can be both rotated and mirrored.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Fastening : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 8;

		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => true;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			using SKPath path = new SKPath();
			path.MoveTo(0, 0);
			// The arc starts at angle 180 on the square around (4, 0) of size 4, which is (0, 0),
			// the current point, so forceMoveTo false adds no visible joining line.
			path.ArcTo(Util.Square(4, 0, 4), 180, -180, forceMoveTo: false);

			canvas.DrawPath(path, paint);
		}
	}
}
