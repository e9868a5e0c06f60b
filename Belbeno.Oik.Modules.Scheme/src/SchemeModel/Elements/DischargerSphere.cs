/*
 * Draws a 4 by 16 sphere discharger: two circles of radius 2 at y = -4 and y = 4. Their inner
 * edges at y = -2 and 2 leave a 4-unit gap, and leads from y = ±8 meet the circles at y = ±6.
 */
using System.Diagnostics.CodeAnalysis;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerSphere : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 4;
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

				canvas.DrawCircle(0, -4, 2, paint);
				canvas.DrawCircle(0, 4, 2, paint);
				canvas.DrawLine(0, -8, 0, -6, paint);
				canvas.DrawLine(0, 8, 0, 6, paint);
			}
		}
	}
}
