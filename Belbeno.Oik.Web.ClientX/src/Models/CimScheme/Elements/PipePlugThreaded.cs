/*
 * Draws a threaded pipe plug as a stroked rectangle, which Draw.DrawRectWithCoords receives as -8,
 * -4, 8, 0. It uses the fixed process device color and the element's line weight.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Заглушка резьбовая
/// </summary>
public class PipePlugThreaded : Element, IXyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 5;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		using var paint = new SKPaint();
		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);

		Draw.DrawRectWithCoords(canvas, -8, -4, 8, 0, paint);

	}


}
