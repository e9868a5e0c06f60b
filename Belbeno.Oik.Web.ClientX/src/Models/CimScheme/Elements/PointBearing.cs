/*
 * Draws a bearing point as a filled circle of radius 4 at the origin in the element's Color. Its
 * diameter of 8 equals Width and Height, and because nothing is stroked, no line weight is
 * applied.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;
/// <summary>
/// Опорная точка
/// </summary>
public class PointBearing : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 8;
	/// <inheritdoc />
	public override int Height => 8;

	/// <inheritdoc />
	public override bool IsRotateEnabled => false;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		using var paint = new SKPaint();
		paint.Color = Color;
		paint.IsStroke = false;

		canvas.DrawCircle(0, 0, 4, paint);
	}

}
