/*
 * Draws a line separator. A Disconnector built from this element's state and bindings paints the
 * main shape. A small rectangle chosen from a DeviceStatus is then laid over it. The style comes
 * from the scene's disconnector style setting unless a caller passes one to PaintCertainStyle.
 * Each overlay method checks unreliable, intermediate, malfunction and on, in that order, and
 * stops at the first match.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
/// Линейный разъединитель
/// </summary>
public class Separator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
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
	public bool IsOnByDefault { get; set; }

	/// <inheritdoc />
	public override void Paint(SKCanvas canvas)
	{
		PaintCertainStyle(canvas, DetectStyle());
	}

	/// <summary>
	/// Отрисовка разъединителя согласно переданному стилю
	/// </summary>
	public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
	{
		// The Disconnector gets rotation and scale as well as colors and statuses, so its drawing
		// lines up with this element. A new one is created on every paint.
		var disconnector = new Disconnector
		{
			Scene = Scene,
			Color = Color,
			ColorDefault = ColorDefault,
			MainTmStatus = MainTmStatus,
			IsOnByDefault = IsOnByDefault,
			RotateAngle = RotateAngle,
			Scale = Scale
		};
		Bindings.ForEach(b => disconnector.AddBinding(b));

		disconnector.PaintCertainStyle(canvas, style);


		var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);
		// Both circle styles share one overlay. Any other style value gets no overlay beyond the
		// disconnector's own drawing.
		switch (style)
		{
			case SettingsSchemeDisconnectorStyle.KnifeCircle:
			case SettingsSchemeDisconnectorStyle.KnifeTwoCircles:
				PaintKnifeCircleStyle(canvas, deviceStatus);
				break;
			case SettingsSchemeDisconnectorStyle.Knife:
				PaintDefaultStyle(canvas, deviceStatus);
				break;
		}
	}

	private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
	{
		using var paint = new SKPaint();
        paint.Color = Color;
        // An unreliable status adds nothing here, so only the disconnector's drawing shows.
        if (deviceStatus.IsUnreliable)
        {
	        return;
        }

        if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            // The canvas is turned by 45 degrees minus RotateAngle before the rectangle is drawn.
            // Save and Restore keep that turn out of later drawing.
            canvas.RotateDegrees(-RotateAngle + 45);
            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
            canvas.Restore();
            return;
        }
        if (deviceStatus.IsMalfunction)
        {
            canvas.Save();
			canvas.RotateDegrees(-RotateAngle + 45);
			using var failurePaint = new SKPaint();
			// A malfunction uses the same turned rectangle, but filled in the failure color with
			// its own paint.
			failurePaint.Color = Draw.ColorFailure;
			failurePaint.IsStroke = false;
			Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, failurePaint);
            canvas.Restore();
            return;
        }

        if (deviceStatus.IsOn)
        {
            Draw.DrawRectWithCoords(canvas, 0, -2, -4, 4, paint);
            return;
		}
		Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
    }

    private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        if (deviceStatus.IsUnreliable)
        {
	        return;
        }

        if (deviceStatus.IsIntermediate)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle +45);
            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
            canvas.Restore();
            return;
        }

        if (deviceStatus.IsMalfunction)
        {
            canvas.Save();
            canvas.RotateDegrees(-RotateAngle + 45);
            using var failurePaint = new SKPaint();
            failurePaint.Color = Draw.ColorFailure;
            failurePaint.IsStroke = false;
            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, failurePaint);
            canvas.Restore();
            return;
        }

        if (deviceStatus.IsOn)
        {
            Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
            return;
        }

        // The off state turns the canvas 30 degrees before drawing, and Restore undoes the turn.
        canvas.Save();
        canvas.RotateDegrees(30);
        Draw.DrawRectWithCoords(canvas, -1, -5, 3, -1, paint);
        canvas.Restore();
    }

    private SettingsSchemeDisconnectorStyle DetectStyle()
	{
		// The style is read from Scene.SchemeSettings on every call, so a changed setting shows on
		// the next paint.
		return Scene.SchemeSettings.SchemeDisconnectorStyle;
	}


}
