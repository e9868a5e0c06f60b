/*
 * Sizes and draws a transformer symbol on a SkiaSharp canvas as overlapping winding circles, one
 * per entry of Windings, each with an optional connection-scheme glyph and tap mark. Resize must
 * run before Paint. It sets _windingRadius and _windingCenter, which every drawing offset uses,
 * then derives the integer Width and Height from the same radius and WindingsCount before calling
 * PrepareBound. In auto-transformer mode winding 0 is drawn as a curved lead anchored on circle 1
 * rather than as a circle of its own. SetCustomizations and UpdateForHighlightMode only change
 * each winding's colour, which Paint, PaintForNavigator and the curve then read.
 */
using Belbeno.Oik.Utils;
using System.Collections.Generic;
using Belbeno.Oik.Modules.Scheme.Model;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;
using Math = System.Math;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{

public class Transformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
	private int _width;
	public override int Width { get => _width; }
	private int _height;
	public override int Height { get => _height; }
	public override bool IsRotateEnabled { get => true; }
	public override bool IsMirrorEnabled { get => true; }
	/// <summary>
	/// Selects the layout case in Resize and Paint. Values outside 1–5 (2–5 in auto mode) match no
	/// case, which gives a zero size and no circles. Windings must hold at least WindingsCount
	/// entries, because Paint indexes it by position from 0 to WindingsCount - 1.
	/// </summary>
	public byte WindingsCount { get; set; }
	public List<Winding> Windings { get; set; }
	public bool IsAutoTransformer { get; set; }
	public bool IsAuxTransformer { get; set; }
	/// <summary>
	/// Set by Resize to 19 for power transformers and 12 for auxiliary ones; it stays 0 until
	/// Resize has run.
	/// </summary>
	private float _windingRadius;
	/// <summary>
	/// Distance from the element origin to a winding centre in stacked layouts. Two circles of
	/// radius r at ±(r - 3) sit 2r - 6 apart and so overlap by 6 units; for r = 19 the centres are
	/// at ±16.
	/// </summary>
	private float _windingCenter;
	private const float PotentWindingRadius = 19;
	private const float AuxWindingRadius = 12;

	/// <summary>
	/// Each size is the extent of the circles that Paint places. For example, a power two-winding
	/// layout has centres at ±16 with r = 19, reaching ±35, hence height (38 - 3) × 2 = 70 and
	/// width 38.
	/// </summary>
	public void Resize()
	{
		_windingRadius = IsAuxTransformer ? AuxWindingRadius : PotentWindingRadius;
		_windingCenter = _windingRadius - 3;

		var width = 0F;
		var height = 0F;

		if (IsAutoTransformer)
		{
			switch (WindingsCount)
			{
				case 2:
					width = _windingRadius * 2;
					height = _windingRadius * 2 + 7 + 7;
					break;
				case 3:
					width = _windingRadius * 2;
					height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
					break;
				case 4:
					width = (_windingRadius * 2 - 3) * 2;
					height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
					break;
				case 5:
					width = (_windingRadius * 2 - 3) * 3;
					height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
					break;
			}
		}
		else
		{
			switch (WindingsCount)
			{
				case 1:
					width = _windingRadius * 2;
					height = _windingRadius * 2;
					break;
				case 2:
					width = _windingRadius * 2;
					height = (_windingRadius * 2 - 3) * 2;
					break;
				case 3:
					width = (_windingRadius * 2 - 3) * 2;
					height = (_windingRadius * 2 - 3) * 2.5F;
					break;
				// Side circles sit at ±(r + 3), so they reach ±(2r + 3), giving width (2r + 3) ×
				// 2; with r = 19 that is 82.
				case 4:
					width = (_windingRadius * 2 + 3) * 2;
					height = (_windingRadius * 2 - 3) * 2;
					break;
				case 5:
					width = (_windingRadius * 2 - 3) * 3;
					height = (_windingRadius * 2 - 3) * 2;
					break;
			}
		}
		// Ceiling rounds up rather than down. Only the 2.5 factor produces a fraction: auxiliary r
		// = 12 with three windings gives 21 × 2.5 = 52.5, stored as 53.
		_width = (int)Math.Ceiling(width);
		_height = (int)Math.Ceiling(height);
		// Runs after the new size is stored, so it sees the updated Width and Height.
		PrepareBound();
	}

	public override void UpdateTopology()
	{
	}

	public override void SetCustomizations()
	{
		foreach (var winding in Windings)
		{
			// Each winding is looked up only by voltage level with an empty value. A winding keeps
			// its current colours when nothing matches or the match has no Color.
			var customization = this.FindMatchingCustomization(winding, AppBaseNs.DataServices.SchemeCustomizationId.VoltageLevel, string.Empty);
			if (customization?.Color != null)
			{
				winding.ColorDefault = customization.Color.GetSkColor();
				winding.Color = winding.ColorDefault;
			}
		}
	}
	private SchemeCustomization FindMatchingCustomization(Transformer.Winding winding, AppBaseNs.DataServices.SchemeCustomizationId id, string value)
	{
		// With the VoltageLevel id passed by SetCustomizations this guard never returns early; for
		// any other id an empty value yields no match.
		if (id != AppBaseNs.DataServices.SchemeCustomizationId.VoltageLevel && string.IsNullOrEmpty(value))
			return null;
		// Scans in scene order and returns the first hit, so the order of Scene.Customizations
		// decides between several matching entries.
		foreach (var customization in this.Scene.Customizations)
		{
			// A voltage-level entry that names a level matches when that level equals the
			// winding's level key, ignoring case.
			if (customization.CustomizationId == AppBaseNs.DataServices.SchemeCustomizationId.VoltageLevel && !string.IsNullOrWhiteSpace(customization.VoltageLevel) &&
			    customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Key))
			{
				return customization;
			}
			// Otherwise an entry with the requested id and value matches, unless it names a
			// voltage level different from the winding's.
			if (customization.CustomizationId == id && customization.Value.EqualsIgnoreCase(value))
			{
				if (!string.IsNullOrWhiteSpace(customization.VoltageLevel) && !customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Key))
					continue;
				return customization;
			}
		}
		return null;
	}

	/// <summary>
	/// Only Color is overwritten and ColorDefault is kept, so turning highlight off restores
	/// whatever was last stored in ColorDefault.
	/// </summary>
	public override void UpdateForHighlightMode(bool isHighlightActive)
	{
		foreach (var winding in Windings)
		{
			winding.Color = isHighlightActive ? this.Scene.InvertedBgColorTransparent : winding.ColorDefault;
		}
	}

	/// <summary>
	/// Each drawing helper sets paint.Color itself, so the one shared stroke paint takes each
	/// winding's colour. The first argument picks the Windings entry, and the x, y pair is the
	/// circle centre relative to the element origin.
	/// </summary>
	public override void Paint(SKCanvas canvas)
	{
		using (var paint = new SKPaint())
		{
			paint.IsStroke = true;
			UpdatePaintWeight(paint);

			// In every auto case the curve is drawn last at the same centre as circle 1, so circle
			// indices start at 1.
			if (IsAutoTransformer)
			{
				switch (WindingsCount)
				{
					case 2:
						DrawWindingAndAutoWindingControls(1, 0, 0, 0, 0, canvas, paint);
						// With r = 19 the curve runs from the right edge (19, 0) through control
						// (19, -20) to (0, -26), then a 7-unit lead up to (0, -33).
						DrawAutoTransformerWindingCurve(0, 0, 0, new AutoWindingCurve
						{
							Start = new Xy(_windingRadius, 0),
							End = new Xy(0, -(_windingRadius + 7)),
							Control = new Xy(_windingRadius, -20),
							ConnectorSize = 7
						}, canvas, paint);
						break;
					case 3:
						DrawWindingAndAutoWindingControls(1, 0, -_windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(2, 0, _windingCenter, 0, 0, canvas, paint);
						DrawAutoTransformerWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve
						{
							Start = new Xy(_windingRadius, 0),
							End = new Xy(0, -(_windingRadius + 9)),
							Control = new Xy(_windingRadius, -22),
							ConnectorSize = 5
						}, canvas, paint);
						break;
					case 4:
						DrawWindingAndAutoWindingControls(1, 0, -(_windingRadius + 3), 0, -2, canvas, paint);
						DrawWindingAndAutoWindingControls(2, _windingCenter, 0, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(3, -_windingCenter, 0, 0, 0, canvas, paint);
						DrawAutoTransformerWindingCurve(0, 0, -(_windingRadius + 3), new AutoWindingCurve
						{
							Start = new Xy(_windingRadius, 0),
							End = new Xy(0, -(_windingRadius + 9)),
							Control = new Xy(_windingRadius, -22),
							ConnectorSize = 5
						}, canvas, paint);
						break;
					case 5:
						DrawWindingAndAutoWindingControls(1, 0, -_windingCenter, 0, 0, canvas, paint);
						// Lower side circles sit at ±(_windingCenter + r), which is ±35 for r =
						// 19.
						DrawWindingAndAutoWindingControls(2, _windingCenter + _windingRadius, _windingCenter, -3, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(3, 0, _windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(4, -(_windingCenter + _windingRadius), _windingCenter, -3, 0, canvas, paint);
						DrawAutoTransformerWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve
						{
							Start = new Xy(_windingRadius, 0),
							End = new Xy(0, -(_windingRadius + 9)),
							Control = new Xy(_windingRadius, -22),
							ConnectorSize = 5
						}, canvas, paint);
						break;
				}
			}
			else
			{
				switch (WindingsCount)
				{
					case 1:
						DrawWindingAndAutoWindingControls(0, 0, 0, 0, 0, canvas, paint);
						break;
					case 2:
						DrawWindingAndAutoWindingControls(0, 0, -_windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(1, 0, _windingCenter, 0, 0, canvas, paint);
						break;
					case 3:
						DrawWindingAndAutoWindingControls(0, 0, -(_windingRadius + 3), 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(1, -_windingCenter, 0, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(2, _windingCenter, 0, 0, 0, canvas, paint);
						break;
					// Cross layout: top and bottom circles at ±_windingCenter, side circles at ±(r
					// + 3). With r = 19 they span x from -41 to 41 and y from -35 to 35, matching
					// Resize's 82 × 70.
					case 4:
						DrawWindingAndAutoWindingControls(0, 0, -_windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(1, (_windingRadius + 3), 0, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(2, 0, _windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(3, -(_windingRadius + 3), 0, 0, 0, canvas, paint);
						break;
					case 5:
						DrawWindingAndAutoWindingControls(0, _windingCenter, -_windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(1, -_windingCenter, -_windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(2, _windingCenter + _windingRadius, _windingCenter, -3, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(3, 0, _windingCenter, 0, 0, canvas, paint);
						DrawWindingAndAutoWindingControls(4, -(_windingCenter + _windingRadius), _windingCenter, 3, 0, canvas, paint);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Ignores the symbol geometry and fills Bound with equal horizontal bands, one per winding in
	/// list order, each in that winding's current colour. For example, a bound 70 high with two
	/// windings gives two bands 35 high.
	/// </summary>
	public override void PaintForNavigator(SKCanvas canvas)
	{
		using (var paint = new SKPaint())
		{
			paint.IsStroke = false;
			var h = Bound.Height / Windings.Count;
			for (var i = 0; i < Windings.Count; i++)
			{
				paint.Color = Windings[i].Color;
				canvas.DrawRect(Bound.Left, Bound.Top + h * i, Bound.Width, h, paint);
			}
		}
	}

	/// <summary>
	/// All curve points are offsets from (x, y). The path is a quadratic curve from Start via
	/// Control to End, then a straight connector running ConnectorSize units further up (toward
	/// negative y). The id picks the winding whose colour is used.
	/// </summary>
	private void DrawAutoTransformerWindingCurve(int id, float x, float y, AutoWindingCurve curve, SKCanvas canvas, SKPaint paint)
	{
		paint.Color = Windings[id].Color;
		using (var path = new SKPath())
		{
			path.MoveTo(x + curve.Start.X, y + curve.Start.Y);
			path.QuadTo(x + curve.Control.X, y + curve.Control.Y, x + curve.End.X, y + curve.End.Y);
			path.LineTo(x + curve.End.X, y + curve.End.Y - curve.ConnectorSize);
			canvas.DrawPath(path, paint);
		}
	}

	/// <summary>
	/// In auto mode circle id shows the tap mark of winding id - 1, so circle 1 carries winding 0's
	/// mark, and winding 0 gets only the curve.
	/// </summary>
	private void DrawWindingAndAutoWindingControls(int id, float x, float y, float connectorOffsetX, float connectorOffsetY, SKCanvas canvas,
	                                               SKPaint paint)
	{
		paint.Color = Windings[id].Color;
		canvas.DrawCircle(x, y, _windingRadius, paint);
		DrawCoilScheme(Windings[id].Scheme, x, y, canvas, paint);
		if (IsAutoTransformer)
		{
			if (id > 0)
				DrawWindingTapArrow(Windings[id - 1].TapArrow, x, y, canvas);
		}
		else DrawWindingTapArrow(Windings[id].TapArrow, x, y, canvas);
	}

	private void DrawCoilScheme(WindingScheme scheme, float x, float y, SKCanvas canvas, SKPaint paint)
	{
		if (scheme == WindingScheme.None)
			return;
		// Glyph half-size: 5 for the 19-radius power winding, 3 for the 12-radius auxiliary one.
		var offset = _windingRadius > 15 ? 5 : 3;
		canvas.Save();
		canvas.Translate(x, y);
		// Rotates by -RotateAngle about the winding centre. Save and Restore confine this rotation
		// and the translation to the glyph.
		canvas.RotateDegrees(-this.RotateAngle);
		using (var path = new SKPath())
		{

			switch (scheme)
			{
				// Three strokes from the centre: down, up-left and up-right.
				case WindingScheme.Wye:
					path.MoveTo(0, 0);
					path.LineTo(0, offset);
					path.MoveTo(0, 0);
					path.LineTo(-offset, -offset);
					path.MoveTo(0, 0);
					path.LineTo(offset, -offset);
					break;
				case WindingScheme.Delta:
					path.MoveTo(0, -offset);
					path.LineTo(offset, offset);
					path.LineTo(-offset, offset);
					path.Close();
					break;
				case WindingScheme.WyeWithZero:
					path.MoveTo(0, 0);
					path.LineTo(0, offset);
					path.MoveTo(0, 0);
					path.LineTo(-offset, -offset);
					path.MoveTo(0, 0);
					path.LineTo(offset, -offset);
					path.MoveTo(0, 0);
					path.LineTo(offset, 0);
					break;
				// Two sides fall from the apex, each with a foot turning inward by 3 units; with
				// the auxiliary offset of 3 the feet have zero length.
				case WindingScheme.DeltaOpened:
					path.MoveTo(0, -offset);
					path.LineTo(offset, offset);
					path.LineTo(offset - 3, offset);
					path.MoveTo(0, -offset);
					path.LineTo(-offset, offset);
					path.LineTo(-(offset - 3), offset);
					break;
				// Three parallel vertical strokes 3 units apart.
				case WindingScheme.ThreePhases:
					path.MoveTo(-3, -offset);
					path.LineTo(-3, offset);
					path.MoveTo(0, -offset);
					path.LineTo(0, offset);
					path.MoveTo(3, -offset);
					path.LineTo(3, offset);
					break;
				// Draws the same strokes as WyeWithZero: a wye plus a horizontal stroke to the
				// right.
				case WindingScheme.WyeWithNeutral:
					path.MoveTo(0, 0);
					path.LineTo(0, offset);
					path.MoveTo(0, 0);
					path.LineTo(-offset, -offset);
					path.MoveTo(0, 0);
					path.LineTo(offset, -offset);
					path.MoveTo(0, 0);
					path.LineTo(offset, 0);
					break;
			}
			canvas.DrawPath(path, paint);
		}
		canvas.Restore();
	}

	/// <summary>
	/// Tap marks use their own grey stroke paint, so they take neither the winding colour nor the
	/// weight that UpdatePaintWeight set on the main paint.
	/// </summary>
	private void DrawWindingTapArrow(WindingTapArrow arrow, float x, float y, SKCanvas canvas)
	{
		if (arrow == WindingTapArrow.None)
			return;
		var radius = _windingRadius;
		canvas.Save();
		canvas.Translate(x, y);
		canvas.RotateDegrees(-this.RotateAngle);
		using (var paint = new SKPaint())
		{
			paint.IsStroke = true;
			paint.Color = new SKColor(128, 128, 128);
			switch (arrow)
			{
				case WindingTapArrow.Linear:
				{
					// Diagonal across the circle's bounding square, from lower-left (-r, r) to
					// upper-right (r, -r).
					canvas.DrawLine(-radius, radius, radius, -radius, paint);
					Draw.DrawArrow(canvas, -radius, radius, radius, -radius, 6, false, paint);
					break;
				}
				case WindingTapArrow.NonLinear:
				{
					canvas.DrawLine(-radius, radius, radius, -radius, paint);
					Draw.DrawArrow(canvas, -radius, radius, radius, -radius, 6, false, paint);
					// Adds a 5-unit horizontal stroke running left from the diagonal's lower-left
					// end.
					canvas.DrawLine(-(radius + 5), radius, -radius, radius, paint);
					break;
				}
				case WindingTapArrow.Tuning:
				{
					canvas.DrawLine(-radius, radius, radius, -radius, paint);
					// Short tick across the upper-right end, perpendicular to the diagonal, from
					// (r - 2, -r - 2) to (r + 2, -r + 2).
					canvas.DrawLine(radius - 2, -radius - 2, radius + 2, -radius + 2, paint);
					break;
				}
			}
		}
		canvas.Restore();
	}

	/// <summary>
	/// Points are relative to the anchor circle centre; ConnectorSize is the length of the straight
	/// lead after End.
	/// </summary>
	private struct AutoWindingCurve
	{
		public Xy Start { get; set; }
		public Xy Control { get; set; }
		public Xy End { get; set; }
		public float ConnectorSize { get; set; }
	}

	/// <summary>
	/// ColorDefault holds the resting colour and Color the one drawn, which highlight mode
	/// replaces.
	/// </summary>
	public class Winding
	{
		public VoltageLevel VoltageLevel { get; set; }

		public SKColor ColorDefault { get; set; }

		public SKColor Color { get; set; }

		public WindingScheme Scheme { get; set; }

		public WindingTapArrow TapArrow { get; set; }
	}

	public enum WindingScheme : byte
	{
		None = 0,
		Wye = 1,
		Delta = 2,
		WyeWithZero = 3,
		DeltaOpened = 4,
		ThreePhases = 5,
		WyeWithNeutral = 6
	}

	public enum WindingTapArrow : byte
	{
		None = 0,
		Linear = 1,
		NonLinear = 2,
		Tuning = 3
	}
}

}
