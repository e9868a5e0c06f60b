/*
 * Draws a direct motor symbol centred on the origin. It is a stroked circle of radius 8 with a
 * bracket and a lead above it and below it, in the element's Color and line weight. The leads end
 * at y = ±16, half of Height 32.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Прямой двигатель.
/// </summary>
public class MotorDirect : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 32;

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

		//обводка, всегда рисуется
		canvas.DrawCircle(0, 0, 8, paint);

		// The bracket ends stop at y = -7, just inside the radius-8 circle. The MoveTo to (0,-16)
		// starts the lead as a separate segment.
		path.MoveTo(-4, -7);
		path.LineTo(-4, -12);
		path.LineTo(4, -12);
		path.LineTo(4, -7);
		path.MoveTo(0, -16);
		path.LineTo(0, -12);

		path.MoveTo(-4, 7);
		path.LineTo(-4, 12);
		path.LineTo(4, 12);
		path.LineTo(4, 7);
		path.MoveTo(0, 16);
		path.LineTo(0, 12);

		canvas.DrawPath(path, paint);
	}

}
