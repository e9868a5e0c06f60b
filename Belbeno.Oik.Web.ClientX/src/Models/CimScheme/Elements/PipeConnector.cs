using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Сварное сединение к трубе
/// </summary>
public class PipeConnector : Element, IXyElement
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
		// Pipe fittings always use the process device colour and ignore Color.
		using var paint = new SKPaint();
		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		canvas.DrawLine(-8, 0, 8, 0, paint);

	}


}
