/*
 * Draws the earthed suppressor figure, with the OvervoltageSuppressor body and a lead and earth
 * mark at y = 20. It then adds two horizontal bars across the body.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Разрядник
/// </summary>
public class OvervoltageSuppressor2WithEarthing : Element, IXyElement, IDependableOnTopologyElement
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
		canvas.DrawLine(0, 16, 0, 20, paint);
		Draw.DrawEarth(canvas, 0, 20, paint);

		// The bars lie at y = ±5 and span x = -4 to 4. They are drawn last, so they sit over the
		// body that is already painted.
		canvas.DrawLine(-4, -5, 4, -5, paint);
		canvas.DrawLine(-4, 5, 4, 5, paint);
	}


}
