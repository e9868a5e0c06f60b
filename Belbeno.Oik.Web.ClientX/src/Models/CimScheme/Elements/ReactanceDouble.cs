/*
 * Draws an arc suppression coil. It is a nearly full open circle with two L-shaped leads that
 * enter from the top and bottom, plus a short stub to the left from x = -12 to -16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Катушка дугогасящая
/// </summary>
public class ReactanceDouble : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 32;
	/// <inheritdoc />
	public override int Height => 32;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => true;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		using var paint = new SKPaint();
		using var path = new SKPath();

		paint.Color = Color;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);

		// forceMoveTo true starts the arc as its own contour. From -20 degrees, the -320 sweep
		// runs counterclockwise and leaves a 40-degree gap on the right, where the leads stop at x
		// = 11.5.
		path.ArcTo(Util.SquareInCenter(12), -20, -320, true);

		path.MoveTo(0, -16);
		path.LineTo(0, -4);
		path.LineTo(11.5f, -4);

		path.MoveTo(0, +16);
		path.LineTo(0, +4);
		path.LineTo(11.5f, +4);

		path.MoveTo(-12, 0);
		path.LineTo(-16, 0);

		canvas.DrawPath(path, paint);
	}


}
