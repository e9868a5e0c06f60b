using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Типовой болтовой соединительный узел с разрезной гильзой с обоих сторон
/// </summary>
public class PipeConnectorUnion : Element, IXyElement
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
		// The open bracket reaches from y = -4 down to y = 0, and both sides stand on the pipe
		// line.
		using var paint = new SKPaint();
		using var path = new SKPath();
		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		path.MoveTo(-8, -4);
		path.LineTo(-8, 0);
		path.LineTo(8, 0);
		path.LineTo(8, -4);

		canvas.DrawPath(path, paint);

	}


}
