/*
 * Draws the same coil path as Coil inside a 12-wide box, then adds two parallel vertical core
 * lines beside it at x = 5 and x = 7.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class CoilCore : Element, IXyElement, IDependableOnTopologyElement
	{
		public override int Width => 12;
		public override int Height => 32;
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

				path.MoveTo(0, -16);
				path.LineTo(0, -12);
				path.ArcTo(Util.Square( 0, -9 , 3), -90f, 180f, false);
				path.ArcTo(Util.Square( 0, -3 , 3), -90f, 180f, false);
				path.ArcTo(Util.Square( 0,  3 , 3), -90f, 180f, false);
				path.ArcTo(Util.Square( 0,  9 , 3), -90f, 180f, false);
				path.LineTo(0, 16);

				canvas.DrawPath(path, paint);
				// The core lines are drawn straight onto the canvas after the path. They start at
				// y = -12, where the top lead ends, and stop at y = 12.
				canvas.DrawLine(5, -12, 5, 12, paint);
				canvas.DrawLine(7, -12, 7, 12, paint);
			}
		}
	}
}
