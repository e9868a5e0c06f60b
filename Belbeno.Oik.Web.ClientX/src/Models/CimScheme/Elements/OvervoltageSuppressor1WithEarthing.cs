/*
 * Draws an earthed suppressor. It paints a new OvervoltageSuppressor that shares this Scene and
 * Color, then extends the lower lead and adds the earth symbol below it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Нелинейный ограничитель перенапряжения с заземлением
/// </summary>
public class OvervoltageSuppressor1WithEarthing : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 16;
	/// <inheritdoc />
	public override int Height => 44;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => true;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{

		using var paint = new SKPaint();

		paint.Color = Color;
		paint.IsStroke = true;
		UpdatePaintWeight(paint);
		new OvervoltageSuppressor { Scene = Scene, Color = Color }.Paint(canvas);
		// This segment continues the suppressor's lead from y = 16 to y = 20, where the earth mark
		// is placed. Height 44 leaves room for the mark.
		canvas.DrawLine(0, 16, 0, 20, paint);
		Draw.DrawEarth(canvas, 0, 20, paint);

	}


}
