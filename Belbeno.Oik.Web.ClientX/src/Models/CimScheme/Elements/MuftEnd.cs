/*
 * Draws a cable end termination as one stroked path in the element's Color and line weight: a
 * short lead from y = -8 into a triangle, then a long tail down to y = 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Концевая заделка кабельной линии
/// </summary>
public class MuftEnd : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 10;
	/// <inheritdoc />
	public override int Height => 32;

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

		// The triangle's apex is at (0,-3) and its base corners are at x = ±5, which matches Width
		// 10. The second MoveTo starts the tail from the middle of the base.
		path.MoveTo(0, -8);
		path.LineTo(0, -3);
		path.LineTo(5, 2);
		path.LineTo(-5, 2);
		path.LineTo(0, -3);
		path.MoveTo(0, 2);
		path.LineTo(0, 16);

		canvas.DrawPath(path, paint);
	}

}
