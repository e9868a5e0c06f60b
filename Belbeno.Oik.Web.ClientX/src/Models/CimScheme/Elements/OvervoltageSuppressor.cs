/*
 * Draws a nonlinear overvoltage suppressor: a centred rectangle from Draw.DrawRectInCenter, leads
 * from y = ±16 to the rectangle, and a slanted stroke across the body. The two earthed suppressor
 * elements paint this figure first and then add their own parts.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Нелинейный ограничитель перенапряжения
/// </summary>
public class OvervoltageSuppressor : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 32;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => true;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{

		using var paint = new SKPaint();
		using var path = new SKPath();

		paint.Color = Color;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);


		Draw.DrawRectInCenter(canvas, 4, 10, paint);
		path.MoveTo(0, -16);
		path.LineTo(0, -10);
		path.MoveTo(0, 16);
		path.LineTo(0, 10);

		// The slash starts as a short vertical tick at x = -8. With no MoveTo between them, it
		// then runs diagonally from (-8,10) to (8,-10).
		path.MoveTo(-8, 14);
		path.LineTo(-8, 10);

		path.LineTo(8, -10);
		canvas.DrawPath(path, paint);
	}


}
