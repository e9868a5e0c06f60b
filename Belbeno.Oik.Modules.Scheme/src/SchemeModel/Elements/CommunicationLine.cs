/*
 * Strokes a line whose shape comes from the inherited point data, laid out relative to the element
 * by PrepareRelativePath; Width and Height stay 0.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class CommunicationLine : XyComplexElement, IDependableOnTopologyElement
	{
		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		public byte? Weight { get; set; }

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			// Paint returns before creating any paint or path object when IsValid is false, so
			// nothing is drawn.
			if (!this.IsValid)
				return;

			using (var paint = new SKPaint())
			using (var path = new SKPath())
			{
				paint.IsStroke = true;
				paint.Color = this.Color;
				// Weight is nullable and is passed on unchanged, so a null value leaves the choice
				// of width to UpdatePaintWeight.
				this.UpdatePaintWeight(paint, this.Weight);
				this.UpdatePaintStyle(paint);

				this.PrepareRelativePath(path);
				canvas.DrawPath(path, paint);
			}
		}
	}
}
