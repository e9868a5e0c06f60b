/*
 * Paints a grounding disconnector whose moving part follows the state that DeviceStatus computes
 * from the scene, telemetry status, bindings and DefaultState. Paint takes the style from the
 * scene settings, and PaintCertainStyle sends Raldeza to its own painter and every other value to
 * the default one. Both painters shift the drawing up by 7.5 and draw the fixed ground symbol and
 * contact. They then pick the state picture in the order unreliable, intermediate, malfunction,
 * on, off, and finish with device marks. Save and Restore keep the shift within one call.
 */
using AppBaseNs.DataPresentation;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class GroundDisconnector : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
	{
		private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
		private static readonly SKColor ColorRed = new SKColor(255, 0, 0);

		#region IxyElement

		public override int Width => 12;

		public override int Height => 31;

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

		public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeGroundDisconnectorStyle style)
		{
			DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);
			switch (style)
			{
				default:
					PaintDefaultStyle(canvas, deviceStatus);

					break;
				case SettingsSchemeGroundDisconnectorStyle.Raldeza:
					PaintRaldeza(canvas, deviceStatus);

					break;
			}
		}

		private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			canvas.Save();

			// After the shift the top bar at -15.5 lands at -23 and the lower lead end at 15.5
			// lands at 8, so the drawing is not centred on the origin.
			canvas.Translate(0, -7.5f);

			using SKPaint paint = new SKPaint();
			using SKPath path = new SKPath();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			// Three bars 4, 8 and 12 units wide at y = -15.5, -12.5 and -9.5 narrow upwards. A
			// stem hangs from the widest bar down to a short bar at -6.5.
			path.MoveTo(-2, -15.5f);
			path.LineTo(2, -15.5f);

			path.MoveTo(-4, -12.5f);
			path.LineTo(4, -12.5f);

			path.MoveTo(-6, -9.5f);
			path.LineTo(6, -9.5f);

			path.MoveTo(0, -9.5f);
			path.LineTo(0, -6.5f);

			path.MoveTo(-3, -6.5f);
			path.LineTo(3, -6.5f);

			path.MoveTo(0, 15.5f);
			path.LineTo(0, 7.5f);

			path.MoveTo(-3, 7.5f);
			path.LineTo(3, 7.5f);

			canvas.DrawPath(path, paint);

			if (deviceStatus.IsUnreliable)
			{
				DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();

				canvas.RotateDegrees(-RotateAngle);

				canvas.DrawLine(-6, 6, 6, -6, paint);

				canvas.Restore();
			}
			else if (deviceStatus.IsMalfunction)
			{
				// The failure box is picked by RotateAngle. At 0 it spans y from 7.5 to -15.5, at
				// 180 that span flips to 15.5 to -7.5, and at 90 x and y swap. Any other angle
				// takes the last box.
				if (RotateAngle == 0)
				{
					DrawFailureMark(canvas, -6, 7.5f, 6, -15.5f);
				}
				else if (RotateAngle == 90)
				{
					DrawFailureMark(canvas, -7.5f, 6, 15.5f, -6);
				}
				else if (RotateAngle == 180)
				{
					DrawFailureMark(canvas, -6, 15.5f, 6, -7.5f);
				}
				else
				{
					DrawFailureMark(canvas, -15.5f, 6, 7.5f, -6);
				}
			}
			else if (deviceStatus.IsOn)
			{
				canvas.DrawLine(0, -5, 0, 5, paint);
			}
			else
			{
				canvas.DrawLine(-6, 0, 6, 0, paint);
			}

			// IsNotPerpendicular decides which of x and y gets the extent 6 and which gets 15.5
			// for the device marks.
			if (IsNotPerpendicular)
			{
				DrawDeviceMarks(canvas, deviceStatus, 6, 15.5f, 6, -15.5f);
			}
			else
			{
				DrawDeviceMarks(canvas, deviceStatus, 15.5f, 6, 15.5f, -6);
			}

			canvas.Restore();
		}

		private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			canvas.Save();

			canvas.Translate(0, -7.5f);

			using SKPaint paint = new SKPaint();
			using SKPath path = new SKPath();

			paint.Color = Color;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			path.MoveTo(-2, -15.5f);
			path.LineTo(2, -15.5f);

			path.MoveTo(-4, -12.5f);
			path.LineTo(4, -12.5f);

			path.MoveTo(-6, -9.5f);
			path.LineTo(6, -9.5f);

			path.MoveTo(0, -9.5f);
			path.LineTo(0, -8.5f);

			path.MoveTo(0, 15.5f);
			path.LineTo(0, 9.5f);

			canvas.DrawPath(path, paint);

			// Only the stubs, contact bar and moving line drawn after this take the state colour;
			// the ground bars already drawn keep Color.
			if (deviceStatus.IsUnreliable) paint.Color = Draw.ColorUnreliableRaldeza;
			else if (deviceStatus.IsOn) paint.Color = ColorRed;
			else if (deviceStatus.IsOff) paint.Color = ColorGreen;
			else paint.Color = Color;

			// Reset reuses the path, so the ground bars are not painted again in the state colour.
			path.Reset();

			path.MoveTo(0, -8.5f);
			path.LineTo(0, -6.5f);

			path.MoveTo(0, 9.5f);
			path.LineTo(0, 7.5f);

			path.MoveTo(-3, 7.5f);
			path.LineTo(3, 7.5f);

			canvas.DrawPath(path, paint);

			if (deviceStatus.IsUnreliable)
			{
				DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();

				canvas.RotateDegrees(-RotateAngle);

				canvas.DrawLine(-6, 6, 6, -6, paint);

				canvas.Restore();
			}
			else if (deviceStatus.IsMalfunction)
			{
				if (RotateAngle == 0)
				{
					DrawFailureMark(canvas, -6, 7.5f, 6, -15.5f);
				}
				else if (RotateAngle == 90)
				{
					DrawFailureMark(canvas, -7.5f, 6, 15.5f, -6);
				}
				else if (RotateAngle == 180)
				{
					DrawFailureMark(canvas, -6, 15.5f, 6, -7.5f);
				}
				else
				{
					DrawFailureMark(canvas, -15.5f, 6, 7.5f, -6);
				}
			}
			else if (deviceStatus.IsOn)
			{
				// On joins the stubs at -6.5 and 7.5 with a straight vertical line; off draws the
				// same span slanted to x = 6.
				canvas.DrawLine(0, -6.5f, 0, 7.5f, paint);
			}
			else
			{
				canvas.DrawLine(0, -6.5f, 6, 7.5f, paint);
			}

			if (IsNotPerpendicular)
			{
				DrawDeviceMarks(canvas, deviceStatus, 6, 15.5f, 6, -15.5f);
			}
			else
			{
				DrawDeviceMarks(canvas, deviceStatus, 15.5f, 6, 15.5f, -6);
			}

			canvas.Restore();
		}

		private SettingsSchemeGroundDisconnectorStyle DetectStyle()
		{
			return Scene.SchemeSettings.SchemeGroundDisconnectorStyle;
		}
	}
}
