/*
 * Paints a fork on a 48x64 element: a bracket whose arms reach the top edge at y = -32 is joined
 * at y = -16 and fed by a stem down to the origin, leaving the lower half empty.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class ForkBus : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 48;

		public override int Height => 64;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();
			using SKPath path = new SKPath();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			path.MoveTo(-24, -32);
			path.LineTo(-24, -16);
			path.LineTo(24, -16);
			path.LineTo(24, -32);
			path.MoveTo(0, -16);
			path.LineTo(0, 0);

			canvas.DrawPath(path, paint);
		}
	}
}
