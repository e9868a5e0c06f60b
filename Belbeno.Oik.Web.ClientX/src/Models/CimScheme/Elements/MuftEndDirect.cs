/*
 * Draws a direct-branch cable end termination. It is the lead, triangle and tail figure of the
 * cable end, with the tail cut off at y = 8 to fit Height 16.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Заделка кабельного конца прямого ответвления кабельной линии
/// </summary>
public class MuftEndDirect : Element, IXyElement, IDependableOnTopologyElement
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

		// The lead runs into the apex at (0,-3) and the triangle closes back there. MoveTo then
		// restarts at the middle of the base, (0,3), for the tail.
		path.MoveTo(0, -8);
		path.LineTo(0, -3);
		path.LineTo(5, 3);
		path.LineTo(-5, 3);
		path.LineTo(0, -3);
		path.MoveTo(0, 3);
		path.LineTo(0, 8);

		canvas.DrawPath(path, paint);
	}

}
