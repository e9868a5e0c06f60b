/*
 * Draws an 8 by 16 arc discharger as one path, with two leads that come in toward the centre from
 * opposite ends.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerArc : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 8;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			using (var path = new SKPath())
			{
				paint.Color = this.Color;
				paint.IsStroke = true;
				this.UpdatePaintWeight(paint);

				path.MoveTo(0, -8);
				path.LineTo(0, -2);
				// Each lead ends in a short slanted stroke toward +x; e.g. the upper lead turns
				// from (0, -2) to (2, -4). This leaves a 4-unit gap between y = -2 and y = 2.
				path.LineTo(2, -4);

				path.MoveTo(0, 8);
				path.LineTo(0, 2);
				path.LineTo(2, 4);

				canvas.DrawPath(path, paint);
			}
		}
	}
}
