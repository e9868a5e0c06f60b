/*
 * Draws a pump as a circle of radius 16 in the process device color. Its look depends on a
 * DeviceStatus built from the scene, MainTmStatus, Bindings and IsOnByDefault. An unreliable or
 * malfunction mark comes first; otherwise a pump that is on gets a filled circle. The outline and
 * the device marks follow.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Вакуумный насос
/// </summary>
public class Pump : Element, IXyElement, IDeviceElement
{

	/// <inheritdoc />
	public override int Width => 32;
	/// <inheritdoc />
	public override int Height => 32;

	/// <inheritdoc />
	public override bool IsRotateEnabled => true;

	/// <inheritdoc />
	public override bool IsMirrorEnabled => false;

	/// <inheritdoc />
	public bool IsOnByDefault { get; set; }

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
		using var paint = new SKPaint();

		// The local function shares paint, so it draws with whatever Style is set when it is
		// called.
		void DrawOutline() => canvas.DrawCircle(0, 0, 16, paint);

		paint.Color = Draw.ColorProcessDevice;

		if (deviceStatus.IsUnreliable)
		{
			DrawUnreliableMark(canvas, deviceStatus, 0, 0, 16);
		}
		else if (deviceStatus.IsMalfunction)
		{
			DrawFailureMark(canvas, -16, 16, 16, -16);
		}
		else if (deviceStatus.IsOn)
		{
			paint.Style = SKPaintStyle.Fill;
			DrawOutline();
		}

		// Stroke is set after the branches, so the outline is drawn over any fill or mark.
		paint.Style = SKPaintStyle.Stroke;
		UpdatePaintWeight(paint);
		DrawOutline();

		DrawDeviceMarks(canvas, deviceStatus, 16, 16, 16, -16);
	}


}
