/*
 * Draws a synchronous motor symbol: a stroked circle of radius 8 with an open arc inside it, both
 * centred on the origin to fit the 16 by 16 size.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Синхронный двигатель.
/// </summary>
public class MotorSync : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 16;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		using var paint = new SKPaint();
		using var path = new SKPath();

		paint.Color = Color;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);

		//обводка, всегда рисуется
		canvas.DrawCircle(0, 0, 8, paint);

		// The path is still empty, so the arc starts its own contour. From -30 degrees, the -300
		// sweep runs counterclockwise and leaves a 60-degree gap.
		path.ArcTo(Util.SquareInCenter(4), -30, -300, false);

		canvas.DrawPath(path, paint);
	}

}
