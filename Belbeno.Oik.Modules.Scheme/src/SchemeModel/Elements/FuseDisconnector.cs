/*
 * Paints a fuse-disconnector whose drawing follows the device state that DeviceStatus computes
 * from the scene, telemetry status, bindings and DefaultState. Paint reads the style from the
 * scene settings. PaintCertainStyle, which can also be called with an explicit style, sends
 * Raldeza to its own painter and every other value to the default one. Both painters test the
 * state in the order unreliable, intermediate, malfunction, on, and otherwise off, then draw
 * device marks whatever the state.
 */
using AppBaseNs.DataPresentation;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class FuseDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
	{
		/// <summary>
		/// Pure green and red, which the Raldeza style uses to tint the off and on states.
		/// </summary>
		private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
		private static readonly SKColor ColorRed = new SKColor(255, 0, 0);

		#region IxyElement

		public override int Width => 12;

		public override int Height => 16;
		#endregion

		#region Rotate

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		#endregion

		#region DefaultState

		public byte DefaultState { get; set; }

		#endregion

		public override void Paint(SKCanvas canvas)
		{
			PaintCertainStyle(canvas, DetectStyle());
		}

		public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeFuseDisconnectorStyle style)
		{
			DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);
			switch (style)
			{
				default:
					PaintDefault(canvas, deviceStatus);

					break;
				case SettingsSchemeFuseDisconnectorStyle.Raldeza:
					PaintRaldeza(canvas, deviceStatus);

					break;
			}
		}

		private void PaintDefault(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			canvas.DrawLine(-4, -8, 4, -8, paint);
			canvas.DrawLine(-4, 8, 4, 8, paint);

			// Each later branch is reached only when the earlier flags are false, so an unreliable
			// device never shows its on or off shape.
			if (deviceStatus.IsUnreliable)
			{
				DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();

				// Turns by 45 degrees minus RotateAngle, which is -45 at RotateAngle 90, so the
				// tilt of the intermediate mark does not follow the element's rotation. Save and
				// Restore confine the turn to this mark.
				canvas.RotateDegrees(-RotateAngle + 45.0f);

				Draw.DrawRectInCenter(canvas, 3, 5, paint);
				canvas.DrawLine(0, -5, 0, 5, paint);

				canvas.Restore();
			}
			else if (deviceStatus.IsMalfunction)
			{
				DrawFailureMark(canvas, -8, 8, 8, -8);
			}
			else if (deviceStatus.IsOn)
			{
				// On draws the rectangle tall with a vertical line; off lays the same shape
				// horizontally.
				Draw.DrawRectInCenter(canvas, 3, 5, paint);
				canvas.DrawLine(0, -5, 0, 5, paint);
			}
			else
			{
				Draw.DrawRectInCenter(canvas, 5, 3, paint);
				canvas.DrawLine(-5, 0, 5, 0, paint);
			}

			DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
		}

		private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			using SKPaint paint = new SKPaint();

			// Raldeza colours the whole symbol by state, red for on and green for off, using
			// Color only when neither applies.
			if (deviceStatus.IsUnreliable) paint.Color = Draw.ColorUnreliableRaldeza;
			else if (deviceStatus.IsOn) paint.Color = ColorRed;
			else if (deviceStatus.IsOff) paint.Color = ColorGreen;
			else paint.Color = Color;

			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			canvas.DrawLine(-4, -8, 4, -8, paint);
			canvas.DrawLine(-4, 8, 4, 8, paint);

			if (deviceStatus.IsUnreliable)
			{
				// Draws the unreliable mark in the Raldeza unreliable colour rather than the
				// default ones.
				DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();

				canvas.RotateDegrees(-RotateAngle + 45.0f);

				Draw.DrawRectInCenter(canvas, 3, 5, paint);
				canvas.DrawLine(0, -5, 0, 5, paint);

				canvas.Restore();
			}
			else if (deviceStatus.IsMalfunction)
			{
				DrawFailureMark(canvas, -8, 8, 8, -8);
			}
			else if (deviceStatus.IsOn)
			{
				Draw.DrawRectInCenter(canvas, 3, 5, paint);
				canvas.DrawLine(0, -5, 0, 5, paint);
			}
			else
			{
				Draw.DrawRectInCenter(canvas, 5, 3, paint);
				canvas.DrawLine(-5, 0, 5, 0, paint);
			}

			DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
		}

		private SettingsSchemeFuseDisconnectorStyle DetectStyle()
		{
			return Scene.SchemeSettings.SchemeFuseDisconnectorStyle;
		}
	}
}
