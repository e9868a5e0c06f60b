/*
 * Draws a connection point as a filled dot of radius 2 at the origin in the element's Color. Its
 * diameter matches Width and Height 4, and because nothing is stroked, no line weight is applied.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Точка присоединения
/// </summary>
public class Point : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 4;
	/// <inheritdoc />
	public override int Height => 4;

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

		canvas.DrawCircle(0, 0, 2, paint);
	}

}
