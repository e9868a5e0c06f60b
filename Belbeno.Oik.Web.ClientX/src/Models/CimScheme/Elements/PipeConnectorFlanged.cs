/*
 * Draws a flanged pipe connection as two parallel horizontal lines, at y = 0 and y = -4. Each runs
 * from x = -8 to 8 and is stroked in the fixed process device color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Фланцевое соединение с трубой
/// </summary>
public class PipeConnectorFlanged : Element, IXyElement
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
		canvas.DrawLine(-8, 0, 8, 0, paint);
		canvas.DrawLine(-8, -4, 8, -4, paint);
	}


}
