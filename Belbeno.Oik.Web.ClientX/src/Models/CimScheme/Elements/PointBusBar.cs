/*
 * Draws a switchgear connection point whose size follows the scene's bus bar weight, not Width and
 * Height. The point style setting chooses between two looks: a ring in the element's Color around
 * a background-colored dot, or a background-colored dot alone.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Точка присоединения к КРУ
/// </summary>
public class PointBusBar : Element, IXyElement, IDependableOnTopologyElement
{

	/// <inheritdoc />
	public override int Width => 5;
	/// <inheritdoc />
	public override int Height => 5;

	/// <inheritdoc />
	public override bool IsRotateEnabled => false;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		if (Scene.SchemeSettings.SchemePointBusBarStyle == SettingsSchemePointBusBarStyle.WithBorder)
		{
			// With weight 4, radius = (4 + 2) / 2 = 3 and the inner radius is 2, so the ring shows
			// 1 unit wide. The float cast keeps odd weights exact: weight 5 gives 3.5 and 2.5.
			var radius = ((float)Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2;
			var outlineRadius = (float)Scene.SchemeSettings.SchemeBusBarWeight / 2;

			using var outline = new SKPaint();
			outline.IsStroke = false;
			outline.Color = Color;
			canvas.DrawCircle(0, 0, radius, outline);

			// One paint is reused for both circles. The background circle has to come second so
			// that it covers the centre of the colored one.
			outline.Color = Scene.BgColor;
			canvas.DrawCircle(0, 0, outlineRadius, outline);
		}
		else
		{
			// Weight 4 gives a radius of (4 - 1) / 2 = 1.5, and weight 1 gives a radius of zero.
			var radius = ((float)Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2;

			using var paint = new SKPaint();
			paint.Color = Scene.BgColor;
			paint.IsStroke = false;

			canvas.DrawCircle(0, 0, radius, paint);
		}
	}

}
