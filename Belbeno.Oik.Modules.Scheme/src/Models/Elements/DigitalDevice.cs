/*
 * Shows an analog measurement as right-aligned text, with an optional unit, inside a box sized by
 * X1..Y2. UpdateText takes the value and colour from the bound analog. Resize measures the unit
 * with the same font that Paint uses. Paint draws the optional background and border, then the
 * unit at the right and the value to its left. Resize must run again after Unit or FontSize
 * changes, because Paint reads the stored UnitWidth.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements {
	public class DigitalDevice : Element, IResizableElement, IAnalogElement {
		public string MainText { get; set; } = "";
		public string Unit { get; set; } = "";

		/// <summary>
		/// Set by Resize. Paint shifts the value left by this width plus 5.
		/// </summary>
		public float UnitWidth { get; set; }

		public override int Width => 0;
		public override int Height => 0;
		public override bool IsRotateEnabled => true;
		public override bool IsMirrorEnabled => false;

		public SKColor UnitColor { get; set; }
		public sbyte Precision { get; set; }
		public float FontSize { get; set; }

		public void UpdateText() {
			// Anything other than a TmAnalog leaves both text and colour unchanged.
			if (this.TmReference is TmAnalog device) {
				this.MainText = device.ValueStringWithPrecision(this.Precision);
				this.Color = this.ColorDefault;
				// Colours are chosen in priority order: unreliable, then alarm level 4, then level
				// 3. Otherwise ColorDefault from the line above is kept.
				if (device.IsUnreliable) {
					this.Color = Draw.ColorMeasurementUnreliable;
				} else if (device.IsAlarmLevel4) {
					this.Color = Draw.ColorMeasurementAlarm4;
				} else if (device.IsAlarmLevel3) {
					this.Color = Draw.ColorMeasurementAlarm3;
				}
			}
		}

		public void Resize() {
			using (var paint = new SKPaint()) {
				paint.TextSize = Util.FontPtToPx(this.FontSize);
				paint.IsAntialias = true;
				paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
				this.UnitWidth = paint.MeasureText(this.Unit);
			}
		}

		public override void Paint(SKCanvas canvas) {
			if (this.BgColor != SKColor.Empty || this.BorderColor != SKColor.Empty) {
				using (var paint = new SKPaint()) {
					if (this.BgColor != SKColor.Empty) {
						paint.Color = this.BgColor;
						paint.IsStroke = false;
						canvas.DrawRect(new SKRect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
					}
					if (this.BorderColor != SKColor.Empty) {
						paint.Color = this.BorderColor;
						paint.IsStroke = true;
						canvas.DrawRect(new SKRect(0, 0, this.X2 - this.X1, this.Y2 - this.Y1), paint);
					}
				}
			}
			using (var paint = new SKPaint()) {
				paint.TextSize = Util.FontPtToPx(this.FontSize);
				paint.IsAntialias = true;
				paint.Typeface = SKTypeface.FromFamilyName(Modus.DefaultFontFamily, SKFontStyleWeight.Medium, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
				paint.TextAlign = SKTextAlign.Right;

				// Shared baseline for unit and value. For example, height 30 and FontSize 12 give
				// y 21.
				float y = (this.Y2 - this.Y1 + this.FontSize) / 2;
				float x = this.X2 - this.X1 - 5;
				if (!string.IsNullOrWhiteSpace(this.Unit)) {
					// An empty UnitColor falls back to Color.
					paint.Color = this.UnitColor != SKColor.Empty ? this.UnitColor : this.Color;
					canvas.DrawText(this.Unit, x, y, paint);
				}

				paint.Color = this.Color;
				// For example, width 100 and UnitWidth 20 put the unit's right edge at 95 and the
				// value's right edge at 70.
				x -= this.UnitWidth + 5;
				canvas.DrawText(this.MainText, x, y, paint);
			}
		}
	}
}
