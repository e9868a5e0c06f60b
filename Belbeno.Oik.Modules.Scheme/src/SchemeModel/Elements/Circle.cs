/*
 * Draws an ellipse sized from the element's X1..X2 and Y1..Y2 span rather than from Width and
 * Height, which are both 0. The background fill is painted before the outline so the stroke lies
 * on top, and either layer is skipped when its colour is SKColor.Empty.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using System.Diagnostics.CodeAnalysis;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Circle : Element
	{
		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		public byte Weight { get; set; }
		public Modus.LineStyle Style { get; set; }

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			using (var paint = new SKPaint())
			{
				if (this.BgColor != SKColor.Empty)
				{
					paint.Color = this.BgColor;
					paint.IsStroke = false;
					canvas.DrawOval(Util.Rect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
				}

				if (this.Color != SKColor.Empty)
				{
					paint.Color = this.Color;
					paint.IsStroke = true;
					// Both helpers receive the raw Weight and also Weight times the scene's
					// current scale; for Weight 2 at scale 1.5 the second value is 3.
					Draw.SetStrokeWidth(paint, this.Weight, this.Weight * this.Scene.SchemeCurrentScale);
					Draw.SetPathEffect(paint, this.Style, this.Weight * this.Scene.SchemeCurrentScale);
					canvas.DrawOval(Util.Rect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
				}
			}
		}
	}
}
