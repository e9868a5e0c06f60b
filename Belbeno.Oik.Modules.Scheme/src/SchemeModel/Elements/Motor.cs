/*
 * Draws four motor symbols, each stroked in Color with the current paint weight around a circle of
 * radius 8 that fills the 16-unit width; none of them reads device state. Each Paint call builds
 * its own paint and path. Each adds a short lead from the circle top at y -8 to y -10, except
 * MotorDirect, whose leads run to y ±16 for its 32-unit height.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class Motor : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		
		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawCircle(0, 0, 8, paint);

			// Open polyline tracing an M inside the circle, from (-3, 3) up, down to the center
			// dip at y 2, then up and down again.
			path.MoveTo(-3, 3);
			path.LineTo(-3, -3);
			path.LineTo(0, 2);
			path.LineTo(3, -3);
			path.LineTo(3, 3);

			path.MoveTo(0, -8);
			path.LineTo(0, -10);

			canvas.DrawPath(path, paint);
		}
	}

	public class MotorAsync : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawCircle(0, 0, 8, paint);
			// Inner circle of radius 4, concentric with the outer one.
			canvas.DrawCircle(0, 0, 4, paint);
			canvas.DrawLine(0, -8, 0, -10, paint);

		}
	}

	public class MotorDirect : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 32;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		
		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawCircle(0, 0, 8, paint);

			// Upper and lower bracket caps start just inside the circle at y ±7 and reach y ±12,
			// each with a lead out to the box edge at y ±16.
			path.MoveTo(-4, -7);
			path.LineTo(-4, -12);
			path.LineTo(4, -12);
			path.LineTo(4, -7);
			path.MoveTo(0, -16);
			path.LineTo(0, -12);

			path.MoveTo(-4, 7);
			path.LineTo(-4, 12);
			path.LineTo(4, 12);
			path.LineTo(4, 7);
			path.MoveTo(0, 16);
			path.LineTo(0, 12);

			canvas.DrawPath(path, paint);
		}
	}

	public class MotorSync : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 16;

		public override int Height => 16;

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		
		public override void Paint(SKCanvas canvas)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();
			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawCircle(0, 0, 8, paint);

			// The arc starts at -30° and sweeps -300°, leaving a 60° gap between -30° and 30° on
			// the positive-x side. The following MoveTo keeps the lead separate from the arc.
			path.ArcTo(Util.SquareInCenter(4), -30, -300, false);
			path.MoveTo(0, -8);
			path.LineTo(0, -10);
			canvas.DrawPath(path, paint);
		}
	}
}
