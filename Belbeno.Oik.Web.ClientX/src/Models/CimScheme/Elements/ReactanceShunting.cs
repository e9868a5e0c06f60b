/*
 * Draws an earthed arc suppression coil. It paints a new Reactance that shares this Scene and
 * Color, then places the earth symbol at the end of the lower lead, y = 16. Height 44 leaves room
 * below it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Катушка дугогасящая с заземлением
/// </summary>
public class ReactanceShunting : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 32;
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

		new Reactance { Scene = Scene, Color = Color }.Paint(canvas);

		Draw.DrawEarth(canvas, 0, 16, paint);
	}

}
