/*
 * Draws a breaker mounted between draw-out contacts at y ±24, half its Height of 48. Under
 * maintenance, only the contacts are drawn, with FirstHalfOnly. Otherwise, a temporary Breaker is
 * painted at the origin and leads join it to the contacts.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DrawoutBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement {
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
					// Only Color, TmReference, DefaultState and RotateAngle are copied. The
					// temporary Breaker's other properties keep their defaults.
					var breaker = new Breaker { Color = this.Color, TmReference = this.TmReference, DefaultState = this.DefaultState, RotateAngle = this.RotateAngle };
					breaker.Paint(canvas);
					// The leads run from ±8 to ±19, stopping short of the contacts at ±24.
					canvas.DrawLine(0, -8, 0, -19, paint);
					Draw.DrawDrawoutContact(canvas, 0, -24, Util.DrawoutContacts.Up, paint);
					canvas.DrawLine(0, 8, 0, 19, paint);
					Draw.DrawDrawoutContact(canvas, 0, 24, Util.DrawoutContacts.Down, paint);
				}
			}
		}
	}
}
