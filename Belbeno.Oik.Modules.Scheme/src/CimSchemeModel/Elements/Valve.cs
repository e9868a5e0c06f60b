/*
 * Draws a valve as a 10-by-16 bow-tie of two triangles meeting at the centre, filled according to
 * the device's state and the scene's valve style. Paint hands the style to PaintCertainStyle,
 * which maps it to an off and an on fill colour and builds a DeviceStatus from the scene,
 * MainTmStatus, Bindings and IsOnByDefault. PaintValve then fills by state, strokes the outline
 * and draws the device marks on top.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{

public class Valve : Element, IXyElement, IDeviceElement
{
	public override int Width => 10;
	public override int Height => 16;
	public override bool IsRotateEnabled => true;
	public override bool IsMirrorEnabled => false;
	
	

	private static readonly SKColor ColorBlack = new SKColor(0, 0, 0);
	private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
	private static readonly SKColor ColorRed = new SKColor(255, 0, 0);

	public bool IsOnByDefault { get; set; }

	public override void Paint(SKCanvas canvas)
	{
		PaintCertainStyle(canvas, this.Scene.SchemeSettings.SchemeValveStyle);
	}
	private void PaintCertainStyle(SKCanvas canvas, AppBaseNs.DataPresentation.SettingsSchemeValveStyle style)
	{
		var deviceStatus = new DeviceStatus(this.Scene, this.MainTmStatus, Bindings, IsOnByDefault, false);
		switch (style)
		{
			case AppBaseNs.DataPresentation.SettingsSchemeValveStyle.SchemeValveStyle2:
				PaintValve(canvas, deviceStatus, ColorBlack, ColorGreen);
				break;
			case AppBaseNs.DataPresentation.SettingsSchemeValveStyle.SchemeValveStyle3:
				PaintValve(canvas, deviceStatus, ColorRed, ColorGreen);
				break;
			case AppBaseNs.DataPresentation.SettingsSchemeValveStyle.SchemeValveStyle4:
				PaintValve(canvas, deviceStatus, ColorGreen, ColorRed);
				break;
			// Any style not listed leaves the off state unfilled, since SKColor.Empty is treated
			// as no fill. It fills the on state in the process-device colour.
			default:
				PaintValve(canvas, deviceStatus, SKColor.Empty, Draw.ColorProcessDevice);
				break;
		}
	}
	private void PaintValve(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
	{
		// Mark offsets swap axes with orientation: (5, 8) when IsNotPerpendicular, (8, 5)
		// otherwise.
		var offsetX = IsNotPerpendicular ? 5F : 8F;
		var offsetY = IsNotPerpendicular ? 8F : 5F;

		using (var paint = new SKPaint())
		{
			paint.IsStroke = false;

			// States are checked in the order unreliable, intermediate, malfunction, on, off; only
			// the first that holds chooses the fill.
			if (deviceStatus.IsUnreliable)
			{
				if (IsNotPerpendicular)
					DrawUnreliableMark(canvas, deviceStatus, 5, 0, 5);
				else
					DrawUnreliableMark(canvas, deviceStatus, 0, -5, 5);

				paint.Color = Draw.ColorUnreliable;
				DrawOutline();
			}
			else if (deviceStatus.IsIntermediate)
			{
				// Intermediate fills the upper triangle with the on colour and the lower one with
				// the off colour; an Empty colour leaves its half unfilled.
				if (bgColorOn != SKColor.Empty)
				{
					paint.Color = bgColorOn;
					DrawFirstHalfOutline();
				}
				if (bgColorOff != SKColor.Empty)
				{
					paint.Color = bgColorOff;
					DrawSecondHalfOutline();
				}
			}
			else if (deviceStatus.IsMalfunction)
			{
				DrawFailureMark(canvas, -offsetX, offsetY, offsetX, -offsetY);
			}
			else if (deviceStatus.IsOn)
			{
				if (bgColorOn != SKColor.Empty)
				{
					paint.Color = bgColorOn;
					DrawOutline();
				}
			}
			else if (bgColorOff != SKColor.Empty)
			{
				paint.Color = bgColorOff;
				DrawOutline();
			}

			// The outline is stroked after any fill, always in the process-device colour, so it
			// lies over the fill.
			paint.Color = Draw.ColorProcessDevice;
			paint.IsStroke = true;
			UpdatePaintWeight(paint);
			DrawOutline();

			DrawDeviceMarks(canvas, deviceStatus, offsetX, offsetY, offsetX, -offsetY);

			// Points (-5,-8), (5,8), (-5,8) and (5,-8) cross at the origin, forming two triangles
			// whose bases lie on the top and bottom edges of the 10-by-16 bounds.
			void DrawOutline()
			{
				using (var path = new SKPath())
				{
					path.MoveTo(-5, -8);
					path.LineTo(5, 8);
					path.LineTo(-5, 8);
					path.LineTo(5, -8);
					path.Close();
					canvas.DrawPath(path, paint);
				}
			}

			void DrawFirstHalfOutline()
			{
				using (var path = new SKPath())
				{
					path.MoveTo(-5, -8);
					path.LineTo(0, 0);
					path.LineTo(5, -8);
					path.Close();
					canvas.DrawPath(path, paint);
				}
			}

			void DrawSecondHalfOutline()
			{
				using (var path = new SKPath())
				{
					path.MoveTo(-5, 8);
					path.LineTo(0, 0);
					path.LineTo(5, 8);
					path.Close();
					canvas.DrawPath(path, paint);
				}
			}
		}
	}
}
}
