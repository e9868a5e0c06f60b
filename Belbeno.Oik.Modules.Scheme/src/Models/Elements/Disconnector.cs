/*
 * Draws a blade between two contact bars at y ±8, chosen from the live device status. It then adds
 * marks for manual setting and operational lock.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class Disconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement {
		public byte DefaultState { get; set; }

		public override int Width => 12;
		public override int Height => 16;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public override void Paint(SKCanvas canvas) {
			// Here the last argument is false, while the draw-out elements pass true.
			var status = new DeviceStatus(this.TmReference, this.Bindings, this.DefaultState, false);
			using (var paint = new SKPaint()) {
				paint.Color = this.Color;
				canvas.DrawLine(-4, -8, 4, -8, paint);
				canvas.DrawLine(-4, 8, 4, 8, paint);
				// The branches are checked in this order, so an unreliable status hides
				// intermediate, failure and on/off. On draws a vertical blade joining the bars;
				// off draws a horizontal one.
				if (status.IsUnreliable) {
					Draw.DrawUnreliableMark(canvas, 0, 0, 6, this, paint);
				} else if (status.IsIntermediate) {
					// Save and Restore keep the counter-rotation for the diagonal from affecting
					// the marks drawn after it.
					canvas.Save();
					canvas.RotateDegrees((float)-this.RotateAngle);
					canvas.DrawLine(-6, 6, 6, -6, paint);
					canvas.Restore();
				} else if (status.IsFailure) {
					Draw.DrawFailureMark(canvas, -8, 8, 8, -8, this);
				} else if (status.IsOn) {
					canvas.DrawLine(0, -6, 0, 6, paint);
				} else {
					canvas.DrawLine(-6, 0, 6, 0, paint);
				}
				// These two marks are independent of the blade branch and of each other. Both sit
				// at (8,8), so both may be drawn.
				if (status.IsManuallySet) {
					Draw.DrawManuallySetMark(canvas, 8, 8, this);
				}
				if (status.IsOperLocked) {
					Draw.DrawOperLockMark(canvas, 8, 8, this);
				}
			}
		}
	}
}
