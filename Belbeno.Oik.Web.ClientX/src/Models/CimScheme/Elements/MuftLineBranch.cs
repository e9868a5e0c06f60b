/*
 * Draws a joint coupling with a branch: a diamond with corners at ±6 on both axes, vertical leads
 * out to y = ±8, and a short stub to the left. Mirroring is enabled for this element, and the left
 * stub is what makes its figure asymmetric.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Соединительная муфта с ответвлением
/// </summary>
public class MuftLineBranch : Element, IXyElement, IDependableOnTopologyElement
{
	/// <inheritdoc />
	public override int Width => 12;
	/// <inheritdoc />
	public override int Height => 16;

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

		path.MoveTo(0, -8);
		path.LineTo(0, -6);
		path.LineTo(6, 0);
		path.LineTo(0, 6);
		path.LineTo(-6, 0);
		path.LineTo(0, -6);

		path.MoveTo(0, 6);
		path.LineTo(0, 8);

		// The stub starts at the diamond's left corner (-6,0) as a separate contour.
		path.MoveTo(-6, 0);
		path.LineTo(-8, 0);

		canvas.DrawPath(path, paint);
	}

}
