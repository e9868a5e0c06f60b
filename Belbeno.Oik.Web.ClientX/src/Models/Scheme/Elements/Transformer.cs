/*
 * Draws a power transformer or autotransformer with one to five windings as overlapping circles,
 * each carrying an optional connection-scheme glyph, tap arrow and lead line. Resize chooses the
 * winding radius and lead length from the Sn flag and computes the bounding size for the mode and
 * winding count. Paint draws around a centre at (0,0) using the radius, lead length and centre
 * offset that Resize stored, so Resize must run first. Windings is indexed by position in Paint,
 * so it needs at least WindingsCount entries. UpdateTopology, HandleCustomizationIfNeeded and
 * UpdateForHighlightMode all change per-winding colours that Paint and PaintForNavigator then use.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using System.Collections.Generic;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Элемент "Трансформатор/Автотрансформатор".
/// Имеет от 1 до 5 обмоток, может иметь исполнение .Sn.
/// Может иметь отпайки (линейная стрелка, нелинейная стрелка или регулировочная).
/// Может иметь схему соединения обмоток (Y, D, Ynm, DD, S, YY).
/// Может иметь вывод обмотки (вверх, вниз, вправо, влево).
/// <see cref="WindingsCount"/>
/// <see cref="Windings"/>
/// <see cref="Mode"/>
/// </summary>
public class Transformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Subtypes the drawing tells apart.
    /// </summary>
    public enum Subtypes : byte
    {
        /// <summary>
        /// Compared against the element's Subtype byte in Paint. For a one-winding transformer,
        /// this value adds a vertical lead on top.
        /// </summary>
        DoubleWindingOnVerticalAutotransformer = 1
    }

    /// <summary>
    /// Per-winding drawing data. ColorDefault is the colour restored when no topology or highlight
    /// state overrides it; Color is the one actually painted.
    /// </summary>
    public class Winding
    {
        public VoltageLevel VoltageLevel { get; set; }
        public SKColor ColorDefault { get; set; }
        public SKColor Color { get; set; }
        public Modus.WindingConnector Connector { get; set; }
        public Modus.WindingScheme Scheme { get; set; }
        public Modus.WindingTapArrow TapArrow { get; set; }
    }

    /// <summary>
    /// Full-size sizes, used when Mode lacks the Sn flag.
    /// </summary>
    private const float PotentWindingRadius = 19f;
    private const float PotentConnectorSize = 7f;

    /// <summary>
    /// Smaller sizes used when Mode has the Sn flag.
    /// </summary>
    private const float TsnWindingRadius = 12f;
    private const float TsnConnectorSize = 3f;

    private int _width;
    private int _height;
    private float _windingRadius;
    private float _connectorSize;

    /// <summary>
    /// Offset of paired winding centres from (0,0), set to radius - 3. With radius 19 the centres
    /// sit at ±16, 32 apart, so two 19-pixel circles overlap by 6 pixels.
    /// </summary>
    private float _windingCenter;
    /// <summary>
    /// Describes the autowinding arc as a quadratic curve relative to a given origin, followed by a
    /// straight lead of length ConnectorSize that goes up (towards negative y) from End.
    /// </summary>
    private struct AutoWindingCurve
    {
        public Util.Xy Start { get; set; }
        public Util.Xy Control { get; set; }
        public Util.Xy End { get; set; }

        public float ConnectorSize { get; set; }
    }

    public List<Winding> Windings { get; set; } = new List<Winding>();

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;

    public Modus.TransformerModes Mode { get; set; }

    /// <summary>
    /// Chooses the layout branch in Resize and Paint. Values outside the handled cases, or 1 for an
    /// autotransformer, give a zero size and draw no windings.
    /// </summary>
    public byte WindingsCount { get; set; }

    public bool IsAutoTransformer => Mode.HasFlag(Modus.TransformerModes.Auto);

    #region User methods

    public void Resize()
    {
        _windingRadius = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnWindingRadius : PotentWindingRadius;

        _connectorSize = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnConnectorSize : PotentConnectorSize;
        // A single winding always gets a 5-pixel lead, whether or not Sn is set.
        if (WindingsCount == 1)
        {
            _connectorSize = 5f;
        }

        // Sizes below repeat the pattern radius*2 - 3 = 35 for radius 19, the width of one circle
        // plus its centre offset from the overlap.
        _windingCenter = _windingRadius - 3f;

        var w = 0f;
        var h = 0f;

        if (IsAutoTransformer)
        {
            switch (WindingsCount)
            {
                // Autotransformer with 2 windings at radius 19: w = 38, h = 38 + 7 + 7 = 52, which
                // leaves room above the circle for the arc and its lead.
                case 2:
                    w = _windingRadius * 2;
                    h = _windingRadius * 2 + 7 + 7;
                    break;
                case 3:
                    if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                    {
                        w = _windingRadius * 2;
                        h = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    }
                    else
                    {
                        w = (_windingRadius * 2 - 3) * 2;
                        h = _windingRadius * 2 + 9 + 13;
                    }
                    break;
                case 4:
                    w = (_windingRadius * 2 - 3) * 2;
                    h = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    break;
                case 5:
                    w = (_windingRadius * 2 - 3) * 3;
                    h = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    break;
            }
        }
        else
        {
            switch (WindingsCount)
            {
                // Radius 19 with the forced 5-pixel lead: w = h = 38 + 5 = 43.
                case 1:
                    w = _windingRadius * 2 + _connectorSize;
                    h = _windingRadius * 2 + _connectorSize;
                    break;
                // Two side-by-side circles: at radius 19, w = 35 * 2 = 70 and h = 38. The Sn
                // radius of 12 gives w = 42 and h = 24.
                case 2:
                    w = (_windingRadius * 2 - 3) * 2;
                    h = _windingRadius * 2;
                    break;
                case 3:
                    w = (_windingRadius * 2 - 3) * 2;
                    h = (_windingRadius * 2 - 3) * 2.5f;
                    break;
                case 4:
                    if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                    {
                        w = (_windingRadius * 2 - 3) * 3;
                        h = (_windingRadius * 2 - 3) * 2;
                    }
                    else
                    {
                        w = (_windingRadius * 2 - 3) * 2;
                        h = (_windingRadius * 2 - 3) * 2;
                    }
                    break;
                case 5:
                    w = (_windingRadius * 2 - 3) * 3;
                    h = (_windingRadius * 2 - 3) * 2;
                    break;
            }
        }

        // Rounded up so that fractional sizes such as the 2.5 factor for three windings never
        // shrink the box.
        _width = (int)System.Math.Ceiling(w);
        _height = (int)System.Math.Ceiling(h);

        PrepareBound();
    }

    public override void UpdateTopology()
    {
        // Skipped until the topology object exists and is initialised, so colours from
        // customization stay in place until then.
        if (Tob == null || !Tob.IsInit)
        {
            return;
        }

        foreach (var winding in Windings)
        {
            // All windings share one topology state: not-voltaged or grounded overrides every
            // winding, and any other state restores each winding's own default.
            winding.Color = Tob.TopologyState switch
            {
                TmTopologyState.IsNotVoltaged => ColorIsNotVoltaged,
                TmTopologyState.IsGrounded => ColorIsGrounded,
                _ => winding.ColorDefault,
            };
        }
    }

    public override void HandleCustomizationIfNeeded(SchemeCustomization customization)
    {
        // A specific customization that does not match this element is ignored completely.
        if (customization.IsSpecific && !DoesSpecificCustomizationMatch(customization))
        {
            return;
        }

        // Not-voltaged and grounded customizations only set element-wide colours that
        // UpdateTopology uses later; they return before any winding is touched.
        if (customization.IsForNotVoltaged)
        {
            ColorIsNotVoltaged = customization.Color;
            return;
        }

        if (customization.IsForGrounded)
        {
            ColorIsGrounded = customization.Color;
            return;
        }

        foreach (var winding in Windings)
        {
            // A specific customization that has a voltage level applies only to windings whose
            // level name matches it, ignoring case; with no level it applies to every winding. A
            // winding without a VoltageLevel is compared as an empty name.
            if (customization.IsSpecific && !string.IsNullOrEmpty(customization.VoltageLevel) && !customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Name ?? string.Empty))
            {
                continue;
            }
            // A general customization always has to match the winding's level name.
            if (!customization.IsSpecific && !customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Name ?? string.Empty))
            {
                continue;
            }

            // Both colours are set, so the change shows straight away and is also the value later
            // topology or highlight resets return to.
            winding.ColorDefault = customization.Color;
            winding.Color = winding.ColorDefault;
        }
    }

    public override void UpdateForHighlightMode(bool isHighlightActive)
    {
        foreach (var winding in Windings)
        {
            // Highlight paints every winding in the scene's inverted transparent colour; switching
            // highlight off returns each winding to its ColorDefault, not to any topology colour.
            winding.Color = isHighlightActive ? Scene.InvertedBgColorTransparent : winding.ColorDefault;
        }
    }

    public override void Paint(SKCanvas canvas)
    {
        // One stroke paint is shared by all the local drawing functions below; each of them sets
        // its colour before drawing.
        using var paint = new SKPaint();
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // Adds the origin x, y to every point, then draws the arc and its lead as one path in
        // winding id's colour.
        void DrawAutoWindingCurve(int id, float x, float y, AutoWindingCurve curve)
        {
            paint.Color = Windings[id].Color;
            using var path = new SKPath();
            path.MoveTo(x + curve.Start.X, y + curve.Start.Y);
            path.QuadTo(x + curve.Control.X, y + curve.Control.Y, x + curve.End.X, y + curve.End.Y);
            // connector
            path.LineTo(x + curve.End.X, y + curve.End.Y - curve.ConnectorSize);
            canvas.DrawPath(path, paint);
        }

        // Draws the circle, then the scheme glyph, the tap arrow and the lead line, all centred at
        // x, y. Only the lead takes the extra offsets.
        void DrawWinding(int id, float x, float y, float connectorOffsetX = 0f, float connectorOffsetY = 0f)
        {
            paint.Color = Windings[id].Color;
            canvas.DrawCircle(x, y, _windingRadius, paint);
            DrawWindingScheme(Windings[id].Scheme, x, y);
            // In an autotransformer, index 0 is the arc and has no circle, so a circle's tap arrow
            // comes from the previous winding's entry: circle 1 shows Windings[0].TapArrow.
            if (IsAutoTransformer)
            {
                if (id > 0)
                {
                    DrawWindingTapArrow(Windings[id - 1].TapArrow, x, y);
                }
            }
            else
            {
                DrawWindingTapArrow(Windings[id].TapArrow, x, y);
            }
            DrawWindingConnector(Windings[id].Connector, x, y, connectorOffsetX, connectorOffsetY);
        }

        void DrawWindingScheme(Modus.WindingScheme scheme, float x, float y)
        {
            if (scheme == Modus.WindingScheme.None)
            {
                return;
            }

            // The glyph is scaled to the circle: 5 for the full radius of 19 and 3 for the Sn
            // radius of 12. With 3, the open-delta feet (offset - 3) shrink to nothing.
            var offset = _windingRadius > 15 ? 5 : 3;

            // draw in (0, 0) + rotate canvas
            canvas.Save();
            // The glyph is drawn at the winding centre with the rotation reversed by -RotateAngle.
            // Save and Restore keep this transform from carrying over to later drawing.
            canvas.Translate(x, y);
            canvas.RotateDegrees(-RotateAngle);
            using var path = new SKPath();

            switch (scheme)
            {
                case Modus.WindingScheme.Wye:                   // Y
                    path.MoveTo(0, 0);
                    path.LineTo(0, offset);
                    path.MoveTo(0, 0);
                    path.LineTo(-offset, -offset);
                    path.MoveTo(0, 0);
                    path.LineTo(offset, -offset);
                    break;
                case Modus.WindingScheme.Delta:                 // D
                    path.MoveTo(0, -offset);
                    path.LineTo(offset, offset);
                    path.LineTo(-offset, offset);
                    path.Close();
                    break;
                case Modus.WindingScheme.WyeWithZero:           // Ynm
                    path.MoveTo(0, 0);
                    path.LineTo(0, offset);
                    path.MoveTo(0, 0);
                    path.LineTo(-offset, -offset);
                    path.MoveTo(0, 0);
                    path.LineTo(offset, -offset);
                    path.MoveTo(0, 0);
                    path.LineTo(offset, 0);
                    break;
                case Modus.WindingScheme.DeltaOpened:           // DD, Sn
                    path.MoveTo(0, -offset);
                    path.LineTo(offset, offset);
                    path.LineTo(offset - 3, offset);
                    path.MoveTo(0, -offset);
                    path.LineTo(-offset, offset);
                    path.LineTo(-(offset - 3), offset);
                    break;
                case Modus.WindingScheme.ThreePhases:           // S
                    path.MoveTo(-3, -offset);
                    path.LineTo(-3, offset);
                    path.MoveTo(0, -offset);
                    path.LineTo(0, offset);
                    path.MoveTo(3, -offset);
                    path.LineTo(3, offset);
                    break;
                case Modus.WindingScheme.WyeWithNeutral:        // YY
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
            canvas.Restore();
        }

        void DrawWindingTapArrow(Modus.WindingTapArrow arrow, float x, float y)
        {
            if (arrow == Modus.WindingTapArrow.None)
            {
                return;
            }

            // The arrow spans the circle's bounding square diagonally, from lower-left (-r, r) to
            // upper-right (r, -r).
            var offset = _windingRadius;

            // draw in (0, 0) + rotate canvas
            canvas.Save();
            canvas.Translate(x, y);
            canvas.RotateDegrees(-RotateAngle);
            // A separate grey paint, so the arrow does not take the winding's colour or the weight
            // set by UpdatePaintWeight.
            using var arrowPaint = new SKPaint();
            arrowPaint.IsStroke = true;
            arrowPaint.Color = new SKColor(128, 128, 128);

            switch (arrow)
            {
                case Modus.WindingTapArrow.Linear:
                    canvas.DrawLine(-offset, offset, offset, -offset, arrowPaint);
                    Draw.DrawArrow(canvas, -offset, offset, offset, -offset, 6, false, arrowPaint);
                    break;

                case Modus.WindingTapArrow.NonLinear:
                    canvas.DrawLine(-offset, offset, offset, -offset, arrowPaint);
                    Draw.DrawArrow(canvas, -offset, offset, offset, -offset, 6, false, arrowPaint);
                    // NonLinear adds a short horizontal foot, 5 pixels long, to the left of the
                    // arrow's start.
                    canvas.DrawLine(-(offset + 5), offset, -offset, offset, arrowPaint);
                    break;

                case Modus.WindingTapArrow.Tuning:
                    canvas.DrawLine(-offset, offset, offset, -offset, arrowPaint);
                    // Tuning has no arrow; it draws a short cross-stroke over the end of the
                    // diagonal.
                    canvas.DrawLine(offset - 2, -offset - 2, offset + 2, -offset + 2, arrowPaint);
                    break;
            }

            canvas.Restore();
        }

        // Draws a lead of length _connectorSize outward from the circle's edge in the given
        // direction. The centre is shifted first, so offsets move the lead sideways along the
        // edge.
        void DrawWindingConnector(Modus.WindingConnector conn, float x, float y, float offsetX = 0f, float offsetY = 0f)
        {
            if (conn == Modus.WindingConnector.None)
            {
                return;
            }

            x += offsetX;
            y += offsetY;

            switch (conn)
            {
                case Modus.WindingConnector.Up:
                    canvas.DrawLine(x, y - _windingRadius, x, y - (_windingRadius + _connectorSize), paint);
                    break;
                case Modus.WindingConnector.Down:
                    canvas.DrawLine(x, y + _windingRadius, x, y + (_windingRadius + _connectorSize), paint);
                    break;
                case Modus.WindingConnector.Right:
                    canvas.DrawLine(x + _windingRadius, y, x + (_windingRadius + _connectorSize), y, paint);
                    break;
                case Modus.WindingConnector.Left:
                    canvas.DrawLine(x - _windingRadius, y, x - (_windingRadius + _connectorSize), y, paint);
                    break;
            }
        }

        // Autotransformer layouts: Windings[0] is always the arc, drawn after the circles, and its
        // lead points up.
        if (IsAutoTransformer)
        {
            switch (WindingsCount)
            {
                // one autowinding
                case 2:
                    DrawWinding(1, 0, 0);
                    // At radius 19: the arc runs from the right edge (19, 0) with control (19,
                    // -20) to (0, -26) above the centre, then a 7-pixel lead goes up to -33. The
                    // lead length stays at the full-size value even with Sn.
                    DrawAutoWindingCurve(0, 0, 0, new AutoWindingCurve()
                    {
                        Start = new Util.Xy(_windingRadius, 0),
                        End = new Util.Xy(0, -(_windingRadius + 7)),
                        Control = new Util.Xy(_windingRadius, -20),
                        ConnectorSize = PotentConnectorSize
                    });
                    break;
                //one autowinding
                case 3:
                    if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                    {
                        DrawWinding(1, 0, -_windingCenter);
                        DrawWinding(2, 0, _windingCenter);
                        DrawAutoWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve()
                        {
                            Start = new Util.Xy(_windingRadius, 0),
                            End = new Util.Xy(0, -(_windingRadius + 9)),
                            Control = new Util.Xy(_windingRadius, -22),
                            ConnectorSize = PotentConnectorSize - 2
                        });
                    }
                    else
                    {
                        DrawWinding(1, _windingCenter, 0);
                        DrawWinding(2, -_windingCenter, 0);
                        // Here the circles sit left and right of (0,0), so the arc starts at the
                        // right circle's outer edge, radius + centre = 35 at full size, and ends
                        // higher with a longer 9-pixel lead.
                        DrawAutoWindingCurve(0, 0, 0, new AutoWindingCurve()
                        {
                            Start = new Util.Xy(_windingRadius + _windingCenter, 0),
                            End = new Util.Xy(0, -(_windingRadius + 3 + 10)),
                            Control = new Util.Xy(_windingRadius + _windingCenter, -22 - 4),
                            ConnectorSize = PotentConnectorSize + 2
                        });
                    }
                    break;
                //one autowinding
                case 4:
                    // The top circle sits radius + 3 above centre and its lead is pulled 2 pixels
                    // up. The arc is anchored at that same point.
                    DrawWinding(1, 0, -(_windingRadius + 3), connectorOffsetY: -2);
                    DrawWinding(2, _windingCenter, 0);
                    DrawWinding(3, -_windingCenter, 0);
                    DrawAutoWindingCurve(0, 0, -(_windingRadius + 3), new AutoWindingCurve()
                    {
                        Start = new Util.Xy(_windingRadius, 0),
                        End = new Util.Xy(0, -(_windingRadius + 9)),
                        Control = new Util.Xy(_windingRadius, -22),
                        ConnectorSize = PotentConnectorSize - 2
                    });
                    break;
                //two autowindings
                case 5:
                    DrawWinding(1, 0, -_windingCenter);
                    // The two outer lower circles sit radius + centre out (35 at full size), and
                    // both leads are shifted 3 pixels left.
                    DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, connectorOffsetX: -3);
                    DrawWinding(3, 0, _windingCenter);
                    DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, connectorOffsetX: -3);
                    DrawAutoWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve()
                    {
                        Start = new Util.Xy(_windingRadius, 0),
                        End = new Util.Xy(0, -(_windingRadius + 9)),
                        Control = new Util.Xy(_windingRadius, -22),
                        ConnectorSize = PotentConnectorSize - 2
                    });
                    break;
            }
        }
        else
        {
            switch (WindingsCount)
            {
                case 1:
                    DrawWinding(0, 0, 0);
                    // A single winding always gets horizontal leads on both sides, drawn in the
                    // last colour set, which is winding 0's.
                    canvas.DrawLine(-_windingRadius, 0, -(_windingRadius + _connectorSize), 0, paint);
                    canvas.DrawLine(_windingRadius, 0, (_windingRadius + _connectorSize), 0, paint);
                    if (Subtype == (byte)Subtypes.DoubleWindingOnVerticalAutotransformer)
                    {
                        canvas.DrawLine(0, -_windingRadius, 0, -(_windingRadius + _connectorSize), paint); // header
                    }
                    break;
                case 2:
                    DrawWinding(0, _windingCenter, 0);
                    DrawWinding(1, -_windingCenter, 0);
                    break;
                case 3:
                    // A third circle sits radius + 3 above centre, overlapping the two
                    // side-by-side circles below it.
                    DrawWinding(0, 0, -(_windingRadius + 3));
                    DrawWinding(1, _windingCenter, 0);
                    DrawWinding(2, -_windingCenter, 0);
                    break;
                case 4:
                    if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                    {
                        // AutoN gives one top circle over a row of three; otherwise the four
                        // circles form a 2x2 grid at ±centre.
                        DrawWinding(0, 0, -_windingCenter);
                        DrawWinding(1, (_windingCenter + _windingRadius), _windingCenter);
                        DrawWinding(2, 0, _windingCenter);
                        DrawWinding(3, -(_windingCenter + _windingRadius), _windingCenter);
                    }
                    else
                    {
                        DrawWinding(0, _windingCenter, -_windingCenter);
                        DrawWinding(1, -_windingCenter, -_windingCenter);
                        DrawWinding(2, _windingCenter, _windingCenter);
                        DrawWinding(3, -_windingCenter, _windingCenter);
                    }
                    break;
                case 5:
                    DrawWinding(0, _windingCenter, -_windingCenter);
                    DrawWinding(1, -_windingCenter, -_windingCenter);
                    // Unlike the autotransformer layout, the right lead shifts left and the left
                    // lead shifts right, so each moves towards the middle.
                    DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, connectorOffsetX: -3);
                    DrawWinding(3, 0, _windingCenter);
                    DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, connectorOffsetX: 3);
                    break;
            }
        }
    }

    /// <summary>
    /// Simplified view: fills the element bound with equal horizontal stripes, one per winding from
    /// top to bottom in list order, each in that winding's current colour.
    /// </summary>
    public override void PaintForNavigator(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.IsStroke = false;
        // Stripe height is the bound height split by the number of windings, e.g. 38 / 2 = 19 per
        // stripe.
        var h = Bound.Height / Windings.Count;

        for (int i = 0; i < Windings.Count; i++)
        {
            paint.Color = Windings[i].Color;
            canvas.DrawRect(Bound.Left, Bound.Top + h * i, Bound.Width, h, paint);
        }
    }

    #endregion
}
