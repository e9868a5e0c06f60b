/*
 * Draws a closed shape from the inherited point data. The shape is filled with BgColor and
 * outlined with Color, and each step is skipped when its colour is SKColor.Empty.
 */
using System.Windows;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Container : XyComplexElement
	{
		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		/// <inheritdoc />
		public override void Paint(SKCanvas canvas)
		{
			if (!this.IsValid)
				return;

			using (var path = new SKPath())
			using (var paint = new SKPaint())
			{
				this.PrepareRelativePath(path);
				// Closing the path joins the last point to the first, so the fill and the outline
				// cover the same closed shape even when the points do not repeat the start.
				path.Close();

				if (this.BgColor != SKColor.Empty)
				{
					paint.Color = this.BgColor;
					paint.IsStroke = false;
					canvas.DrawPath(path, paint);
				}

				if (this.Color != SKColor.Empty)
				{
					// No weight is applied, so the outline keeps the stroke width the new SKPaint
					// started with.
					paint.Color = this.Color;
					paint.IsStroke = true;
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
