/*
 * Draws a reactor coil. A lead runs down from the top to y = -9, followed by a three-quarter arc
 * around the origin, a line into the centre, and a lead down to y = 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Катушка реактивного сопротивления базового напряжения 0,4кВ трансформатора собственных нужд
/// </summary>
public class Reactance : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 18;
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

		path.MoveTo(0, -16);
		path.LineTo(0, -9);
		// From -90 degrees, the 270-degree clockwise sweep ends at 180 degrees, on the left of the
		// oval. LineTo(0,0) then joins that end to the centre, where the lower lead starts.
		path.ArcTo(Util.SquareInCenter(9), -90, 270, false);
		path.LineTo(0, 0);
		path.LineTo(0, 16);

		canvas.DrawPath(path, paint);
	}


}
