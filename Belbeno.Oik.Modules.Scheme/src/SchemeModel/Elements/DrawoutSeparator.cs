/*
 * Paints a separator with drawout contacts. Its look depends on the drawout state from a
 * DeviceStatus built with isDrawout set, and on the scheme's drawout style. The separator symbol
 * comes from a temporary Separator that copies this element's scene, colours, telemetry status,
 * default state, rotation, scale and bindings. That Separator then paints with the disconnector
 * style chosen by IsRegimeElement. Under checkup or maintenance, the first halves of both contacts
 * are drawn and the style decides the rest; otherwise the full contacts and their joining lines
 * are drawn.
 */
using AppBaseNs.DataPresentation;

using static Belbeno.Oik.Modules.Scheme.Model.Util;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
	public class DrawoutSeparator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
	{
		#region IxyElement

		public override int Width => 16;

		public override int Height => 48;
		#endregion

		#region Rotate

		public override bool IsRotateEnabled => true;

		public override bool IsMirrorEnabled => false;

		#endregion Rotate

		#region DefaultState

		/// <summary>
		/// Passed both to DeviceStatus and to the temporary Separator, so the two fall back on the
		/// same state.
		/// </summary>
		public byte DefaultState { get; set; }

		#endregion DefaultState

		public override void Paint(SKCanvas canvas)
		{
			using SKPaint paint = new SKPaint();

			paint.Color = Color;
			paint.Style = SKPaintStyle.Stroke;
			UpdatePaintWeight(paint);

			DeviceStatus deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, isDrawout: true);

			// Both drawout conditions share the first contact halves drawn here; the style switch
			// only decides what completes them.
			if (deviceStatus.IsDrawoutUnderCheckup || deviceStatus.IsDrawoutUnderMaintenance)
			{
				Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.FirstHalf, paint);
				Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.FirstHalf, paint);
				switch (Scene.SchemeSettings.SchemeDrawoutStyle)
				{
					case SettingsSchemeDrawoutStyle.Default:
						PaintSeparator(canvas, Color);

						canvas.DrawLine(0, -8.0f, 0, -16, paint);
						Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.SpecialLastHalf, paint);

						canvas.DrawLine(0, 8, 0, 16, paint);
						Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.SpecialLastHalf, paint);

						if (deviceStatus.IsDrawoutUnderCheckup)
						{
							Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);
						}

						break;

					case SettingsSchemeDrawoutStyle.Alternative:
					case SettingsSchemeDrawoutStyle.AlternativeExtended:
						// Maintenance is tested before checkup, so when both flags are set the
						// shifted maintenance picture is the one drawn.
						if (deviceStatus.IsDrawoutUnderMaintenance)
						{
							// Moves everything drawn after this 5 units along x, so the separator
							// and contact tails sit beside the first halves instead of joining
							// them.
							canvas.Translate(5, 0);

							PaintSeparator(canvas, Color);

							canvas.DrawLine(0, -8.0f, 0, -19, paint);
							Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.LastHalf, paint);

							canvas.DrawLine(0, 8, 0, 19, paint);
							Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.LastHalf, paint);
						}
						else if (deviceStatus.IsDrawoutUnderCheckup)
						{
							PaintSeparator(canvas, Color);

							canvas.DrawLine(0, -8.0f, 0, -14, paint);
							Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.ReversedLastHalf, paint);

							canvas.DrawLine(0, 8, 0, 14, paint);
							Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.ReversedLastHalf, paint);
						}

						break;

					// Any other style keeps only the first contact halves, plus a separator
					// painted white when under checkup.
					default:
						if (deviceStatus.IsDrawoutUnderCheckup)
						{
							PaintSeparator(canvas, SKColors.White);
						}

						break;
				}
			}
			else
			{
				PaintSeparator(canvas, Color);

				canvas.DrawLine(0, -8.0f, 0, -19, paint);
				Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);

				canvas.DrawLine(0, 8, 0, 19, paint);
				Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
			}
		}

		private void PaintSeparator(SKCanvas canvas, SKColor color)
		{
			Separator separator = new Separator()
			{
				Scene = Scene,
				Color = color,
				ColorDefault = ColorDefault,

				MainTmStatus = MainTmStatus,
				DefaultState = DefaultState,

				RotateAngle = RotateAngle,
				ScalePower = ScalePower
			};
			Bindings.ForEach(b => separator.AddBinding(b));
			separator.PaintCertainStyle(canvas, DetectStyle());
		}

		private SettingsSchemeDisconnectorStyle DetectStyle()
		{
			return IsRegimeElement
				? Scene.SchemeSettings.SchemeDisconnectorRegimeStyle
				: Scene.SchemeSettings.SchemeDisconnectorStyle;
		}
	}
}
