/*
 * Draws a 6 by 16 spark gap by calling the shared discharger-gap helper once at the origin with
 * this element's colour and stroke weight.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DischargerSparkGap : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 6;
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
				// DischargerTube makes this same call and then adds a rectangle.
				Draw.DrawDischargerGap(canvas, 0, 0, paint);
			}
		}
	}
}
