/*
 * Draws a 32 by 32 compensator: a circle of radius 13 at the origin, a lead going up from its top
 * at y = -13, and two horizontal bars inside the circle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Compensator : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 32;
		public override int Height => 32;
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

				canvas.DrawCircle(0, 0, 13, paint);
				canvas.DrawLine(0, -13, 0, -19, paint);
				// Rotating by the negative of RotateAngle turns only the two bars drawn next back
				// by the element's angle. The circle and lead were already drawn and keep their
				// orientation.
				canvas.RotateDegrees(-this.RotateAngle);
				canvas.DrawLine(-5, -2, 5, -2, paint);
				canvas.DrawLine(-5, 2, 5, 2, paint);
			}
		}
	}
}
