/*
 * Holds a closed polygon given as absolute points in Xy. Resize grows the box X1..Y2 to cover the
 * points, and Paint draws them relative to X1,Y1, filled first and then outlined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Container : Element, IResizableElement {
		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => false;
		public override bool IsMirrorEnabled => false;

		public List<Util.Xy> Xy { get; set; }

		public void Resize() {
			this.Xy.ForEach(point => {
				// An X1 or Y1 of 0 or less counts as unset, so the first point sets it. For
				// example, X1 of 0 with point X values 10 then 4 becomes 10, then 4. X2 and Y2
				// only ever grow.
				this.X1 = this.X1 > 0 ? Math.Min(this.X1, point.X) : point.X;
				this.Y1 = this.Y1 > 0 ? Math.Min(this.Y1, point.Y) : point.Y;
				this.X2 = Math.Max(this.X2, point.X);
				this.Y2 = Math.Max(this.Y2, point.Y);
			});
		}

		public override void Paint(SKCanvas canvas) {
			// Nothing is drawn for a null or empty point list.
			if (this.Xy == null || this.Xy.Count == 0) return;
			using (var path = new SKPath())
			using (var paint = new SKPaint()) {
				var xy1 = this.Xy.First();
				path.MoveTo(xy1.X - this.X1, xy1.Y - this.Y1);
				foreach (var xy2 in this.Xy.Skip(1))
					path.LineTo(xy2.X - this.X1, xy2.Y - this.Y1);
				// Close joins the last point back to the first.
				path.Close();

				if (this.BgColor != SKColor.Empty) {
					paint.Color = this.BgColor;
					paint.IsStroke = false;
					canvas.DrawPath(path, paint);
				}
				if (this.Color != SKColor.Empty) {
					paint.Color = this.Color;
					paint.IsStroke = true;
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
