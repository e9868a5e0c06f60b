/*
 * Draws a disconnector between draw-out contacts at y ±24, half its Height of 48. A maintenance
 * status leaves only the contacts, drawn with FirstHalfOnly. Any other status paints a temporary
 * Disconnector at the origin with leads out to the contacts.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DrawoutDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement {
		public byte DefaultState { get; set; }

		public override int Width => 12;
		public override int Height => 48;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			var status = new DeviceStatus(this.TmReference, this.Bindings, this.DefaultState, true);
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				paint.Style = SKPaintStyle.Stroke;

				if (status.IsDrawoutUnderMaintenance) {
					Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up | Util.DrawoutContacts.FirstHalfOnly, paint);
					Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down | Util.DrawoutContacts.FirstHalfOnly, paint);
				} else {
					// This copies Color, TmReference, DefaultState and RotateAngle only. The
					// temporary Disconnector's other properties stay at their defaults.
					var device = new Disconnector { Color = this.Color, TmReference = this.TmReference, DefaultState = this.DefaultState, RotateAngle = this.RotateAngle };
					device.Paint(canvas);
					// The leads span ±8 to ±19 and end just before the contacts at ±24.
					canvas.DrawLine(0, -8, 0, -19, paint);
					Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up, paint);
					canvas.DrawLine(0, 8, 0, 19, paint);
					Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down, paint);
				}
			}
		}
	}
}
