using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Заглушка приваренная к трубе с торца
/// </summary>
public class PipePlug : Element, IXyElement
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

		// This draws the same single line as PipeConnector; the two symbols look the same.
		using var paint = new SKPaint();
		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		canvas.DrawLine(-8, 0, 8, 0, paint);

	}


}
