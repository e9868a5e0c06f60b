/*
 * Draws a pipeline by filling an SKPath with PrepareRelativePath and stroking it in the process
 * device color. Width and Height are zero and rotation and mirroring are off, so the shape comes
 * entirely from the path.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Линия трубопровода.
/// </summary>
public class PipeLine : XyComplexElement
{
	/// <inheritdoc />
	public override int Width => 0;
	/// <inheritdoc />
	public override int Height => 0;

	/// <inheritdoc />
	public override bool IsRotateEnabled => false;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		// An element that fails IsValid paints nothing.
		if (!IsValid)
		{
			return;
		}

		using var paint = new SKPaint();
		using var path = new SKPath();

		paint.Color = Draw.ColorProcessDevice;
		paint.IsStroke = true;

		UpdatePaintWeight(paint);

		PrepareRelativePath(path, false);

		canvas.DrawPath(path, paint);
	}




}
