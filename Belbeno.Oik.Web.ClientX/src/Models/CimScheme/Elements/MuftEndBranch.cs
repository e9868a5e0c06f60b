/*
 * Draws a cross-branch cable end termination. It is a wide triangle from x = -14 to 14, matching
 * Width 28, with two short legs that hang from its base down to y = 8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Заделка кабельного конца поперечного ответвления кабельной линии
/// </summary>
public class MuftEndBranch : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 28;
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
		path.MoveTo(0, -8);
		path.LineTo(14, 4);
		path.LineTo(-14, 4);
		path.LineTo(0, -8);

		// Each leg starts its own contour at the base line y = 4. The triangle is closed by its
		// own LineTo back to the apex, and the legs do not join it.
		path.MoveTo(-8, 4);
		path.LineTo(-8, 8);

		path.MoveTo(8, 4);
		path.LineTo(8, 8);

		canvas.DrawPath(path, paint);
	}

}
