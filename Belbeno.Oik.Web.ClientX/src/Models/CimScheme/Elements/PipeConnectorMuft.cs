/*
 * Draws a coupling pipe connection as two vertical lines at x = ±4 that run from y = -8 to 8,
 * matching Width 9 and Height 16. They use the fixed process device color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Муфтовое соединение с трубой
/// </summary>
public class PipeConnectorMuft : Element, IXyElement
{

	/// <inheritdoc />
	public override int Width => 9;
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
		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		canvas.DrawLine(-4, -8, -4, 8, paint);
		canvas.DrawLine(4, -8, 4, 8, paint);

	}


}
