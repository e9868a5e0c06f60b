/*
 * Draws a joint coupling: a stroked diamond centred on the origin with corners at ±6, and vertical
 * leads from y = -8 and to y = 8 that meet its top and bottom corners.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Cоединительная муфта
/// </summary>
public class MuftLineJoint : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 12;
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

		// The top lead and the diamond form one contour that ends back at the top corner. MoveTo
		// then starts the bottom lead apart, so no line runs from (0,-6) to (0,6).
		path.MoveTo(0, -8);
		path.LineTo(0, -6);
		path.LineTo(6, 0);
		path.LineTo(0, 6);
		path.LineTo(-6, 0);
		path.LineTo(0, -6);

		path.MoveTo(0, 6);
		path.LineTo(0, 8);

		canvas.DrawPath(path, paint);
	}

}
