/*
 * Holds the scheme's shared colours and dash patterns and extension methods on SKCanvas and
 * SKPaint for drawing element symbols. Each shape helper builds lines or one SKPath at fixed
 * offsets around an anchor point and draws it with the caller's paint, so size and placement come
 * from whatever canvas transform is already in effect. The paint helpers change a paint only when
 * the weight they are given is large enough: above 1 for stroke width and above 0.25 for dash
 * effects. The three dash effects are static instances shared by every paint they are assigned to.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Utils;
using SkiaSharp;
using System;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public static class Draw
	{
		public static readonly SKColor ColorUnreliable = new SKColor(255, 255, 255);
		public static readonly SKColor ColorProcessDevice = new SKColor(220, 200, 40);
		public static readonly SKColor ColorFailure = new SKColor(255, 0, 0);
		public static readonly SKColor ColorManuallySet = new SKColor(50, 205, 50);
		public static readonly SKColor ColorAbnormalStatus = new SKColor(0xFF, 0x98, 0x00);
		public static readonly SKColor ColorNormalStatusOff = new SKColor(0xF4, 0x43, 0x36);
		public static readonly SKColor ColorHasTmProvider = new SKColor(0x21, 0x96, 0xF3);
		public static readonly SKColor ColorLampOnDefault = new SKColor(0, 128, 0);
		public static readonly SKColor ColorLampOffDefault = new SKColor(255, 0, 0);
		public static readonly SKColor ColorIsNotVoltagedDefault = new SKColor(255, 255, 255);
		public static readonly SKColor ColorIsGroundedDefault = new SKColor(205, 255, 155);
		public static readonly SKColor ColorPermittedGround = new SKColor(205, 255, 155);
		public static readonly SKColor ColorAnalogIsUnreliable = new SKColor(255, 255, 255);
		public static readonly SKColor ColorAnalogIsWarning = new SKColor(255, 255, 0);
		public static readonly SKColor ColorAnalogIsAlarm = new SKColor(255, 82, 82);
		public static readonly SKColor ColorHasQuickBinding = new SKColor(0xFF, 0x98, 0x00);
		public static readonly SKColor ColorHasExtraBinding = new SKColor(0x03, 0xA9, 0xF4);
		public static readonly SKColor ColorHasMainStatusBinding = new SKColor(0xE9, 0x1E, 0x63);
		public static readonly SKColor ColorHasMainAnalogBinding = new SKColor(0x9C, 0x27, 0xB0);
		public static readonly SKColor ColorHasParentBinding = new SKColor(0x00, 0x96, 0x88);
		public static readonly SKColor ColorHasAbnormalStatus = new SKColor(0xFF, 0x98, 0x00);
		public static readonly SKColor ColorHasNormalOffStatus = new SKColor(0xF4, 0x43, 0x36);
		public static readonly SKColor ColorIsInTopologyTrace = new SKColor(0xFF, 0x57, 0x22);
		public static readonly SKColor ColorNavigatorSelection = new SKColor(0xff, 0, 0);
		public static readonly SKColor ColorDefaultBorder = new SKColor(16, 16, 16);
		public static readonly SKColor ColorDateTime = new SKColor(0xFF, 0xBE, 0x00);
		public static readonly SKColor ColorUnreliableRaldeza = new SKColor(0xff, 53, 0xff);

		public static readonly byte NavigatorAlphaLevel = 0x50;

		/// <summary>
		/// At or below this weight, both SetPathEffect overloads leave the paint's path effect
		/// unchanged.
		/// </summary>
		private static readonly float MinWeightToRenderDashLines = 0.25f;
		/// <summary>
		/// Intervals alternate between on and off lengths starting at phase 0, so this draws a
		/// 6-unit dash followed by a 3-unit gap.
		/// </summary>
		private static readonly SKPathEffect LineStyleDash = SKPathEffect.CreateDash([6, 3], 0);
		private static readonly SKPathEffect LineStyleDot = SKPathEffect.CreateDash([2, 3], 0);
		/// <summary>
		/// Four intervals give a 6-unit dash, a 3-unit gap, a 2-unit dot and a 3-unit gap,
		/// repeating every 14 units.
		/// </summary>
		private static readonly SKPathEffect LineStyleDashDot = SKPathEffect.CreateDash([6, 3, 2, 3], 0);

		public static void DrawRectInCenter(this SKCanvas canvas, float widthRadius, float heightRadius, SKPaint paint)
		{
			canvas.DrawRect(Util.RectInCenter(widthRadius, heightRadius), paint);
		}

		public static void DrawSquareInCenter(this SKCanvas canvas, float radius, SKPaint paint)
		{
			canvas.DrawRect(Util.SquareInCenter(radius), paint);
		}

		public static void DrawSquare(this SKCanvas canvas, float x, float y, float radius, SKPaint paint)
		{
			canvas.DrawRect(Util.Square(x, y, radius), paint);
		}

		public static void DrawRectWithCoords(this SKCanvas canvas, float x1, float y1, float x2, float y2, SKPaint paint)
		{
			canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
		}

		/// <summary>
		/// Draws only the head at (x2, y2) and not the shaft; the head points along the direction
		/// from (x1, y1). Each barb lies pointerSize back from the tip and is turned 30 degrees to
		/// one side. For example, from (0,0) to (10,0) with size 4, the barbs land near (6.54, -2)
		/// and (6.54, 2).
		/// </summary>
		public static void DrawArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
		{
			float degrees = MathUtil.DegreeToRad(30);
			float angle = (float)Math.Atan2(y2 - y1, x2 - x1);
			using var p = new SKPath();
			// The closed form is a three-point path that starts and ends at the tip, which a fill
			// paint fills. The open form is a V drawn from one barb through the tip to the other.
			if (isClosed)
			{
				p.MoveTo(x2, y2);
				p.LineTo(x2 - pointerSize * (float)Math.Cos(angle + degrees), y2 - pointerSize * (float)Math.Sin(angle + degrees));
				p.LineTo(x2 - pointerSize * (float)Math.Cos(angle - degrees), y2 - pointerSize * (float)Math.Sin(angle - degrees));
				p.LineTo(x2, y2);
			}
			else
			{
				p.MoveTo(x2 - pointerSize * (float)Math.Cos(angle + degrees), y2 - pointerSize * (float)Math.Sin(angle + degrees));
				p.LineTo(x2, y2);
				p.LineTo(x2 - pointerSize * (float)Math.Cos(angle - degrees), y2 - pointerSize * (float)Math.Sin(angle - degrees));
			}
			canvas.DrawPath(p, paint);
		}

		/// <summary>
		/// Draws the head at (x1, y1). The open V and the closed triangle both have their barbs
		/// leaning toward (x2, y2).
		/// </summary>
		public static void DrawReverseArrow(this SKCanvas canvas, float x1, float y1, float x2, float y2, float pointerSize, bool isClosed, SKPaint paint)
		{
			float degrees = MathUtil.DegreeToRad(30);
			float angle = (float)Math.Atan2(y2 - y1, x2 - x1);
			using var p = new SKPath();
			if (isClosed)
			{
				p.MoveTo(x1, y1);
				// The barbs are offset forward along the direction from (x1, y1) toward (x2, y2),
				// with plus signs where DrawArrow uses minus. For example, (0,0) to (10,0) with
				// size 4 puts them near (3.46, 2) and (3.46, -2).
				p.LineTo(x1 + pointerSize * (float)Math.Cos(angle + degrees), y1 + pointerSize * (float)Math.Sin(angle + degrees));
				p.LineTo(x1 + pointerSize * (float)Math.Cos(angle - degrees), y1 + pointerSize * (float)Math.Sin(angle - degrees));
				p.LineTo(x1, y1);
			}
			else
			{
				p.MoveTo(x1 + pointerSize * (float)Math.Cos(angle + degrees), y1 + pointerSize * (float)Math.Sin(angle + degrees));
				p.LineTo(x1, y1);
				p.LineTo(x1 + pointerSize * (float)Math.Cos(angle - degrees), y1 + pointerSize * (float)Math.Sin(angle - degrees));
			}
			canvas.DrawPath(p, paint);
		}

		public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawDrawoutContact(x, y, Util.DrawoutContactDirection.Up, Util.DrawoutContactParts.Default, paint);
		}

		public static void DrawDrawoutContactUp(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
		{
			canvas.DrawDrawoutContact(x, y, Util.DrawoutContactDirection.Up, parts, paint);
		}

		public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawDrawoutContact(x, y, Util.DrawoutContactDirection.Down, Util.DrawoutContactParts.Default, paint);
		}

		public static void DrawDrawoutContactDown(this SKCanvas canvas, float x, float y, Util.DrawoutContactParts parts, SKPaint paint)
		{
			canvas.DrawDrawoutContact(x, y, Util.DrawoutContactDirection.Down, parts, paint);
		}

		/// <summary>
		/// Every part is a chevron with its apex on x and arms 4 units to each side. d mirrors the
		/// vertical offsets: Down gives 1 and Up gives -1. Each flag adds its own chevron to one
		/// path, so parts combine, and with no flags nothing visible is drawn.
		/// </summary>
		private static void DrawDrawoutContact(this SKCanvas canvas, float x, float y, Util.DrawoutContactDirection direction, Util.DrawoutContactParts parts, SKPaint paint)
		{
			float d = direction == Util.DrawoutContactDirection.Down ? 1 : -1;
			using var p = new SKPath();
			// The apex is at y itself; for Down with y = 20, the arms end at (x - 4, 16) and (x +
			// 4, 16).
			if (parts.HasFlag(Util.DrawoutContactParts.FirstHalf))
			{
				p.MoveTo(x - 4, y - 4 * d);
				p.LineTo(x, y);
				p.LineTo(x + 4, y - 4 * d);
			}
			if (parts.HasFlag(Util.DrawoutContactParts.LastHalf))
			{
				// This chevron sits 5 units behind the first; for Down with y = 20, its apex is at
				// 15 and its arms end at 11.
				float lh = y - 5 * d;
				p.MoveTo(x - 4, lh - 4 * d);
				p.LineTo(x    , lh);
				p.LineTo(x + 4, lh - 4 * d);
			}
			if (parts.HasFlag(Util.DrawoutContactParts.SpecialLastHalf))
			{
				// This variant sits 8 units back and adds an 8-unit-wide horizontal bar through
				// its apex.
				float lh = y - 8 * d;
				p.MoveTo(x - 4, lh - 4 * d);
				p.LineTo(x    , lh);
				p.LineTo(x + 4, lh - 4 * d);
				p.MoveTo(x - 4, lh);
				p.LineTo(x + 4, lh);
			}
			if (parts.HasFlag(Util.DrawoutContactParts.ReversedLastHalf))
			{
				// Here the arms point back toward y; for Down with y = 20, the apex is at 10 and
				// the arms end at 14.
				float rlh = y - 10 * d;
				p.MoveTo(x - 4, rlh + 4 * d);
				p.LineTo(x, rlh);
				p.LineTo(x + 4, rlh + 4 * d);
			}
			canvas.DrawPath(p, paint);
		}
		/// <summary>
		/// Draws a mark 6 units tall above (x, y): a vertical stroke with a short tick at
		/// mid-height, and a bent stroke from (x+3, y) through (x+1, y-3) to (x+3, y-6).
		/// </summary>
		public static void DrawDrawoutUnderCheckupSpecial(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			using var p = new SKPath();
			p.MoveTo(x, y);
			p.LineTo(x, y - 6);
			p.MoveTo(x, y - 3);
			p.LineTo(x + 1, y - 3);
			p.MoveTo(x + 3, y);
			p.LineTo(x + 1, y - 3);
			p.LineTo(x + 3, y - 6);
			canvas.DrawPath(p, paint);
		}

		/// <summary>
		/// Two shafts run from 8 units out to 2 units from y, and their heads face each other
		/// across a 4-unit gap centred on (x, y). DrawHalfDischargerGap draws only the upper shaft
		/// and its head.
		/// </summary>
		public static void DrawDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawLine(x, y - 8, x, y - 2, paint);
			canvas.DrawDischargerGapArrowDown(x, y - 2, paint);
			canvas.DrawLine(x, y + 8, x, y + 2, paint);
			canvas.DrawDischargerGapArrowUp(x, y + 2, paint);
		}

		public static void DrawHalfDischargerGap(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawLine(x, y - 8, x, y - 2, paint);
			canvas.DrawDischargerGapArrowDown(x, y - 2, paint);
		}

		/// <summary>
		/// The point is at (x, y) and the arms are 2 units above it, so in Skia's downward y axis
		/// the head points down; ArrowUp mirrors it.
		/// </summary>
		public static void DrawDischargerGapArrowDown(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawLine(x, y, x - 2, y - 2, paint);
			canvas.DrawLine(x, y, x + 2, y - 2, paint);
		}

		public static void DrawDischargerGapArrowUp(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			canvas.DrawLine(x, y, x - 2, y + 2, paint);
			canvas.DrawLine(x, y, x + 2, y + 2, paint);
		}

		/// <summary>
		/// Three horizontal bars spaced 3 units apart, 12, 8 and 4 units wide, with the widest
		/// lying on y.
		/// </summary>
		public static void DrawEarth(this SKCanvas canvas, float x, float y, SKPaint paint)
		{
			using var p = new SKPath();
			p.MoveTo(x - 6, y);
			p.LineTo(x + 6, y);
			p.MoveTo(x - 4, y + 3);
			p.LineTo(x + 4, y + 3);
			p.MoveTo(x - 2, y + 6);
			p.LineTo(x + 2, y + 6);
			canvas.DrawPath(p, paint);
		}

		/// <summary>
		/// Takes a start and an end angle, not Skia's start and sweep. The start is normalised and
		/// the sweep to endAngle is computed by MathUtil, whose rules decide the direction of the
		/// arc.
		/// </summary>
		public static void DrawArc(this SKCanvas canvas, SKRect oval, float startAngle, float endAngle, SKPaint paint)
		{
			using var p = new SKPath();

			var normalizedStartAngle = MathUtil.NormalizeDegree(startAngle);
			var sweepAngle = MathUtil.GetSweepAngleDegrees(normalizedStartAngle, endAngle);

			p.AddArc(oval, normalizedStartAngle, sweepAngle);

			canvas.DrawPath(p, paint);
		}

		/// <summary>
		/// The new width is weight, but it is gated by possibleWeight: at 1 or below, for example
		/// 0.5, the paint keeps its current width.
		/// </summary>
		public static void SetStrokeWidth(this SKPaint paint, float weight, float possibleWeight)
		{
			if (possibleWeight > 1f)
			{
				paint.StrokeWidth = weight;
			}
		}

		/// <summary>
		/// Styles without a case here leave PathEffect untouched, as do weights at or below 0.25. A
		/// paint that already has a dash therefore keeps it.
		/// </summary>
		public static void SetPathEffect(this SKPaint paint, SettingsSchemeLineStyle style, float possibleWeight)
		{
			if (possibleWeight <= MinWeightToRenderDashLines)
			{
				return;
			}

			switch (style)
			{
				case SettingsSchemeLineStyle.DashLine:
					paint.PathEffect = LineStyleDash;
					break;
				case SettingsSchemeLineStyle.DotLine:
					paint.PathEffect = LineStyleDot;
					break;
				case SettingsSchemeLineStyle.DashDotLine:
					paint.PathEffect = LineStyleDashDot;
					break;
			}
		}

		/// <summary>
		/// Same mapping for the Modus line-style enum, using the same three shared effects.
		/// </summary>
		public static void SetPathEffect(this SKPaint paint, Modus.LineStyle style, float possibleWeight)
		{
			if (possibleWeight <= MinWeightToRenderDashLines)
			{
				return;
			}

			switch (style)
			{
				case Modus.LineStyle.Dash:
					paint.PathEffect = LineStyleDash;
					break;
				case Modus.LineStyle.Dot:
					paint.PathEffect = LineStyleDot;
					break;
				case Modus.LineStyle.DashDot:
					paint.PathEffect = LineStyleDashDot;
					break;
			}
		}
	}
}
