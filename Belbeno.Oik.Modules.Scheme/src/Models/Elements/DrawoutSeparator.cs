/*
 * Draws a separator held between draw-out contacts at y ±24. When the status reports maintenance,
 * only the contacts appear, drawn with FirstHalfOnly. Otherwise, a temporary Separator is painted
 * at the origin and linked to the contacts by leads.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DrawoutSeparator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement {
		public byte DefaultState { get; set; }

		public override int Width => 12;
		public override int Height => 48;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.Style = SKPaintStyle.Stroke;

				var status = new DeviceStatus(this.TmReference, this.Bindings, this.DefaultState, true);
				if (status.IsDrawoutUnderMaintenance) {
					Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up | Util.DrawoutContacts.FirstHalfOnly, paint);
					Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down | Util.DrawoutContacts.FirstHalfOnly, paint);
				} else {
					// The temporary Separator receives only Color, TmReference, DefaultState and
					// RotateAngle. Everything else keeps its default.
					var device = new Separator { Color = this.Color, TmReference = this.TmReference, DefaultState = this.DefaultState, RotateAngle = this.RotateAngle };
					device.Paint(canvas);
					// The leads run from ±8 to ±19, leaving room for the contacts at ±24.
					canvas.DrawLine(0, -8, 0, -19, paint);
					Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up, paint);
					canvas.DrawLine(0, 8, 0, 19, paint);
					Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down, paint);
				}
			}
		}
	}
}
