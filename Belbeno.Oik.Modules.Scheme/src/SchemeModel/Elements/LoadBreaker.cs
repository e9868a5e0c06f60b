/*
 * Draws a load-breaker symbol, 12 by 16 units, in a style taken from the scheme settings. Paint
 * gets the style from DetectStyle and hands it to PaintCertainStyle, which builds one DeviceStatus
 * from Scene, MainTmStatus, Bindings and DefaultState for the styles drawn here. Three styles
 * instead copy this element's properties and bindings into a temporary Breaker or Disconnector and
 * let that element draw. The self-drawn styles stroke the body in Color, pick one state branch in
 * a fixed priority, and finish with DrawDeviceMarks.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using AppBaseNs.DataPresentation;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class LoadBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
	{
		/// <summary>
		/// Static, so every instance shares them. The two diamond-with-connectors styles use green
		/// and red in swapped roles, and yellow fills the intermediate diamond.
		/// </summary>
		private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
		private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
		private static readonly SKColor ColorYellow = new SKColor(255, 255, 0);

		public override int Width => 12;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;
		/// <summary>
		/// Passed unchanged into DeviceStatus and into each temporary Breaker or Disconnector.
		/// </summary>
		public byte DefaultState { get; set; }
		
		
		public override void Paint(SKCanvas canvas)
		{
			PaintCertainStyle(canvas, DetectStyle());
		}

		/// <summary>
		/// Public, so a caller can force a style regardless of the settings. An enum value that is
		/// not listed falls to PaintDefaultStyle.
		/// </summary>
		public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeLoadBreakerStyle style)
		{
			var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState);
			switch (style)
			{
				case SettingsSchemeLoadBreakerStyle.Triangle:
					PaintTriangleStyle(canvas, deviceStatus);
					break;
				case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsGreenRed:
					PaintDiamondWithConnectors(canvas, deviceStatus, ColorGreen, ColorRed);
					break;
				case SettingsSchemeLoadBreakerStyle.KnifeTwoCircles:
					PaintKnifeTwoCirclesStyle(canvas);
					break;
				case SettingsSchemeLoadBreakerStyle.DiamondTransparentRed:
					PaintDiamondTransparentRedStyle(canvas);
					break;
				case SettingsSchemeLoadBreakerStyle.Raldeza:
					PaintRaldeza(canvas, deviceStatus);
					break;
				case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsRedGreen:
					PaintDiamondWithConnectors(canvas, deviceStatus, ColorRed, ColorGreen);
					break;
				case SettingsSchemeLoadBreakerStyle.DiamondKnifeModusLike:
					PaintDiamondKnifeModusLike(canvas, deviceStatus);
					break;
				default:
					PaintDefaultStyle(canvas);
					break;
			}
		}

		/// <summary>
		/// Copies the visual and status properties and each binding into a new Breaker and lets
		/// that Breaker's own Paint draw. PaintKnifeTwoCirclesStyle and
		/// PaintDiamondTransparentRedStyle do the same copying but force a fixed style.
		/// </summary>
		private void PaintDefaultStyle(SKCanvas canvas)
		{
			var breaker = new Breaker
			{
				Scene = Scene,
				Color = Color,
				ColorDefault = ColorDefault,
				MainTmStatus = MainTmStatus,
				DefaultState = DefaultState,
				RotateAngle = RotateAngle,
				ScalePower = ScalePower
			};
			Bindings.ForEach(b => breaker.AddBinding(b));
			breaker.Paint(canvas);
		}

		private void PaintKnifeTwoCirclesStyle(SKCanvas canvas)
		{
			var disconnector = new Disconnector
			{
				Scene = Scene,
				Color = Color,
				ColorDefault = ColorDefault,
				MainTmStatus = MainTmStatus,
				DefaultState = DefaultState,
				RotateAngle = RotateAngle,
				ScalePower = ScalePower
			};
			Bindings.ForEach(b => disconnector.AddBinding(b));
			disconnector.PaintCertainStyle(canvas, SettingsSchemeDisconnectorStyle.KnifeTwoCircles);
		}

		private void PaintDiamondTransparentRedStyle(SKCanvas canvas)
		{
			var breaker = new Breaker
			{
				Scene = Scene,
				Color = Color,
				ColorDefault = ColorDefault,
				MainTmStatus = MainTmStatus,
				DefaultState = DefaultState,
				RotateAngle = RotateAngle,
				ScalePower = ScalePower
			};
			Bindings.ForEach(b => breaker.AddBinding(b));
			breaker.PaintCertainStyle(canvas, SettingsSchemeBreakerStyle.DiamondTransparentRed);
		}

		/// <summary>
		/// Draws a downward triangle spanning x ±6, with stubs out to y ±8. The priority is
		/// unreliable, then malfunction, then on. Only an on device gets the path filled; every
		/// other state keeps the outline alone.
		/// </summary>
		private void PaintTriangleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			using (var paint = new SKPaint())
			using (var path = new SKPath())
			{
				paint.Color = Color;
				paint.Style = SKPaintStyle.Stroke;
				UpdatePaintWeight(paint);
				path.MoveTo(-6, -6);
				path.LineTo(6, -6);
				path.LineTo(0, 6);
				path.Close();
				canvas.DrawLine(0, -8, 0, -6, paint);
				canvas.DrawLine(0, 8, 0, 6, paint);
				canvas.DrawPath(path, paint);
				if (deviceStatus.IsUnreliable)
				{
					DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
				}
				else if (deviceStatus.IsMalfunction)
				{
					DrawFailureMark(canvas, -6, 6, 6, -6);
				}
				else if (deviceStatus.IsOn)
				{
					paint.Style = SKPaintStyle.Fill;
					canvas.DrawPath(path, paint);
				}

				DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
			}
		}		
				
		/// <summary>
		/// Draws a diamond between bars at y ±6, with stubs out to y ±8. The caller's colors decide
		/// whether green or red means on. The priority is unreliable, intermediate, malfunction,
		/// on, and otherwise off, so unlike the triangle an off device is filled too.
		/// </summary>
		private void PaintDiamondWithConnectors(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
		{
			using (var paint = new SKPaint())
			{
				// Closes over paint, so each call fills or strokes with whatever color and style
				// paint holds at that moment.
				void DrawOutline()
				{
					using var path = new SKPath();
					path.MoveTo(-6, 0);
					path.LineTo(0, 6);
					path.LineTo(6, 0);
					path.LineTo(0, -6);
					path.Close();
					canvas.DrawPath(path, paint);
				}

				paint.Color = Color;
				paint.Style = SKPaintStyle.Stroke;
				UpdatePaintWeight(paint);
				canvas.DrawLine(0, -8, 0, -6, paint);
				canvas.DrawLine(0, 8, 0, 6, paint);
				canvas.DrawLine(-6, -6, 6, -6, paint);
				canvas.DrawLine(-6, 6, 6, 6, paint);
				if (deviceStatus.IsUnreliable)
				{
					DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
				}
				else if (deviceStatus.IsIntermediate)
				{
					paint.Color = ColorYellow;
					paint.Style = SKPaintStyle.Fill;
					DrawOutline();
				}
				else if (deviceStatus.IsMalfunction)
				{
					DrawFailureMark(canvas, -6, 6, 6, -6);
				}
				else if (deviceStatus.IsOn)
				{
					paint.Style = SKPaintStyle.Fill;
					paint.Color = bgColorOn;
					DrawOutline();
				}
				else
				{
					paint.Style = SKPaintStyle.Fill;
					paint.Color = bgColorOff;
					DrawOutline();
				}
				// Reset because the branches may have left a fill color and style. Stroking last
				// keeps the outline on top of the fill, and unreliable or malfunction states still
				// get an outline.
				paint.Color = Color;
				paint.Style = SKPaintStyle.Stroke;
				DrawOutline();
				DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
			}
		}
		
		/// <summary>
		/// Colors every line by state: the unreliable color, red for on, green for off, and Color
		/// for a device that is neither. The fixed parts are the top stub, a bar at y -6 and a
		/// radius-2 circle centered at y -4, which spans y -6 to -2.
		/// </summary>
		private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			using var paint = new SKPaint();

			if (deviceStatus.IsUnreliable)
			{
				paint.Color = Draw.ColorUnreliableRaldeza;
			}
			else if (deviceStatus.IsOn)
			{
				paint.Color = ColorRed;
			}
			else if (deviceStatus.IsOff)
			{
				paint.Color = ColorGreen;
			}
			else
			{
				paint.Color = Color;
			}

			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			canvas.DrawLine(0, -8, 0, -6, paint);
			canvas.DrawLine(-4, -6, 4, -6, paint);
			canvas.DrawCircle(0, -4, 2, paint);
			canvas.DrawLine(0, 8, 0, 6, paint);
			if (deviceStatus.IsUnreliable)
			{
				DrawUnreliableMark(canvas, deviceStatus, 0, 2, 5, SKColor.Empty, Draw.ColorUnreliableRaldeza);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();
				// Cancels the element's rotation, so the intermediate slash keeps one on-screen
				// slope for any RotateAngle. Restore brings the matrix back before
				// DrawDeviceMarks.
				canvas.RotateDegrees(-RotateAngle);
				canvas.DrawLine(-6, 4, 6, -4, paint);
				canvas.Restore();

			}
			else if (deviceStatus.IsMalfunction)
			{
				DrawFailureMark(canvas, -6, 6, 6, -6);
			}
			else if (deviceStatus.IsOn)
			{
				// On closes the gap from the circle's bottom at y -2 to the lower stub at y 6.
				canvas.DrawLine(0, -2, 0, 6, paint);
			}
			else
			{
				// Off tilts the blade away, from (0, 6) to (6, -2).
				canvas.DrawLine(0, 6, 6, -2, paint);
			}

			DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
		}
		
		/// <summary>
		/// The diamond and bars are always stroked in Color. State shows as a short line inside the
		/// diamond: vertical for on, horizontal for off and diagonal for intermediate.
		/// </summary>
		private void PaintDiamondKnifeModusLike(SKCanvas canvas, DeviceStatus deviceStatus)
		{
			using var paint = new SKPaint();
			using var path = new SKPath();

			paint.Color = Color;
			paint.Style = SKPaintStyle.Stroke;
			UpdatePaintWeight(paint);
			canvas.DrawLine(0, -8, 0, -6, paint);
			canvas.DrawLine(0, 8, 0, 6, paint);
			canvas.DrawLine(-6, -6, 6, -6, paint);
			canvas.DrawLine(-6, 6, 6, 6, paint);

			path.MoveTo(-6, 0);
			path.LineTo(0, 6);
			path.LineTo(6, 0);
			path.LineTo(0, -6);
			path.Close();
			canvas.DrawPath(path, paint);

			if (deviceStatus.IsUnreliable)
			{
				DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
			}
			else if (deviceStatus.IsIntermediate)
			{
				canvas.Save();
				// Rotation is cancelled here, the same as for the Raldeza intermediate slash.
				canvas.RotateDegrees(-RotateAngle);
				canvas.DrawLine(-3, 3, 3, -3, paint);
				canvas.Restore();
			}
			else if (deviceStatus.IsMalfunction)
			{
				DrawFailureMark(canvas, -6, 6, 6, -6);
			}
			else if (deviceStatus.IsOn)
			{
				canvas.DrawLine(0, -3, 0, 3, paint);
			}
			else
			{
				canvas.DrawLine(-3, 0, 3, 0, paint);
			}

			DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
		}
		
		/// <summary>
		/// Regime elements read SchemeLoadBreakerRegimeStyle; all others read
		/// SchemeLoadBreakerStyle.
		/// </summary>
		private SettingsSchemeLoadBreakerStyle DetectStyle()
		{
			return IsRegimeElement
				? Scene.SchemeSettings.SchemeLoadBreakerRegimeStyle
				: Scene.SchemeSettings.SchemeLoadBreakerStyle;
		}
	}
}
