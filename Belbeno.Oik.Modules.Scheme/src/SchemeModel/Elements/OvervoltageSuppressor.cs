/*
 * Draws a suppressor body and two variants with earthing, all stroked in Color. The base class
 * strokes a centered rectangle through DrawRectInCenter, leads from y ±16 to ±10, and a bent
 * diagonal across the body. Both variants paint a fresh base element, built with this element's
 * Scene and Color, for the body. They then add a lead from y 16 to 20 and an earth symbol at that
 * point, which is why their Height is 44 rather than 32.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class OvervoltageSuppressor : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 32;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => true;
		
		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawRectInCenter(4, 10, paint);
			path.MoveTo(0, -16);
			path.LineTo(0, -10);
			path.MoveTo(0, 16);
			path.LineTo(0, 10);
			// The diagonal starts with a short vertical foot at x -8 from y 14 to 10, then runs to
			// (8, -10), crossing the body.
			path.MoveTo(-8, 14);
			path.LineTo(-8, 10);
			path.LineTo(8, -10);
			canvas.DrawPath(path, paint);
		}
	}

	public class OvervoltageSuppressor1WithEarthing : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 44;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => true;

		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			var child = new OvervoltageSuppressor { Scene = Scene, Color = Color };
			child.Paint(canvas);
			canvas.DrawLine(0, 16, 0, 20, paint);
			canvas.DrawEarth(0, 20, paint);
		}
	}

	public class OvervoltageSuppressor2WithEarthing : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 44;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => true;

		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			var child = new OvervoltageSuppressor { Scene = Scene, Color = Color };
			child.Paint(canvas);
			canvas.DrawLine(0, 16, 0, 20, paint);
			canvas.DrawEarth(0, 20, paint);
			// Two short bars at y ±5 across x ±4 are the only difference from the first variant.
			canvas.DrawLine(-4, -5, 4, -5, paint);
			canvas.DrawLine(-4, 5, 4, 5, paint);
		}
	}
}
