/*
 * Draws a power transformer as overlapping circles, one per winding, laid out by WindingsCount and
 * the Auto and AutoN mode flags. Resize picks the circle radius and connector length from the Sn
 * flag, then works out the bounding size for the layout. Paint repeats the same layouts around the
 * origin. Its local functions draw each circle with its scheme glyph, tap arrow and connector
 * stub. The Windings list holds each winding's colours. Topology, customization and highlight
 * handling change those colours, and Paint and PaintForNavigator read them. Paint reads Windings
 * by position, so the list needs as many entries as the chosen layout uses.
 */
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using System.Runtime.InteropServices;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Transformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
    /// <summary>
    /// Two symbol sizes: the Sn flag picks the smaller Tsn radius and connector; otherwise the
    /// Potent pair is used.
    /// </summary>
    private const float PotentWindingRadius = 19.0f;

    private const float PotentConnectorSize = 7.0f;

    private const float TsnWindingRadius = 12.0f;

    private const float TsnConnectorSize = 3.0f;

    /// <summary>
    /// Bounding size from the last Resize, rounded up.
    /// </summary>
    private int _width;
    private int _height;

    private float _windingRadius;

    private float _connectorSize;

    /// <summary>
    /// Offset of a circle's centre from the origin, set to radius minus 3. Two circles at plus and
    /// minus this offset overlap by 6: centres 2r-6 apart against a combined span of 2r.
    /// </summary>
    private float _windingCenter;


    public override int Width => _width;
    public override int Height => _height;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public Modus.TransformerModes Mode { get; set; }

    /// <summary>
    /// Layouts follow WindingsCount, while PaintForNavigator counts the Windings list instead.
    /// </summary>
    public byte WindingsCount { get; set; }

    public List<Winding> Windings { get; set; }

    public bool IsAutoTransformer => Mode.HasFlag(Modus.TransformerModes.Auto);


    public void Resize()
    {
        // Potent gives radius 19, connector 7 and centre 16. Sn gives 12, 3 and 9.
        _windingRadius = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnWindingRadius : PotentWindingRadius;
        _connectorSize = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnConnectorSize : PotentConnectorSize;

        // A single-winding symbol uses a connector of 5 whatever the Sn flag says.
        if (WindingsCount == 1)
        {
            _connectorSize = 5f;
        }

        _windingCenter = _windingRadius - 3f;

        float width = 0;
        float height = 0;

        // 2r-3 is the span each overlapping circle adds. Non-auto with two Potent windings gives
        // width (38-3)*2 = 70 and height 38. Auto with two: height 2r+14 covers the circle plus
        // the curve and stub that rise 14 above it. Counts with no case leave both sizes at 0.
        if (IsAutoTransformer)
        {
            switch (WindingsCount)
            {
                case 2:
                    width = _windingRadius * 2;
                    height = _windingRadius * 2 + 7 + 7;
                    break;

                case 3 when Mode.HasFlag(Modus.TransformerModes.AutoN):
                    width = _windingRadius * 2;
                    height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    break;

                case 3:
                    width = (_windingRadius * 2 - 3) * 2;
                    height = _windingRadius * 2 + 13 + 9;
                    break;

                case 4:
                    width = (_windingRadius * 2 - 3) * 2;
                    height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    break;

                case 5:
                    width = (_windingRadius * 2 - 3) * 3;
                    height = (_windingRadius * 2 - 3) * 2 + 9 + 5;
                    break;

                default:
                    break;
            }
        }
        else
        {
            switch (WindingsCount)
            {
                case 1:
                    width = _windingRadius * 2 + _connectorSize;
                    height = _windingRadius * 2 + _connectorSize;
                    break;

                case 2:
                    width = (_windingRadius * 2 - 3) * 2;
                    height = _windingRadius * 2;
                    break;

                case 3:
                    width = (_windingRadius * 2 - 3) * 2;
                    height = (_windingRadius * 2 - 3) * 2.5f;
                    break;

                case 4 when Mode.HasFlag(Modus.TransformerModes.AutoN):
                    width = (_windingRadius * 2 - 3) * 3;
                    height = (_windingRadius * 2 - 3) * 2;
                    break;

                case 4:
                    width = (_windingRadius * 2 - 3) * 2;
                    height = (_windingRadius * 2 - 3) * 2;

                    break;

                case 5:
                    width = (_windingRadius * 2 - 3) * 3;
                    height = (_windingRadius * 2 - 3) * 2;

                    break;
            }
        }

        // Rounds up so that fractional sizes never shrink the bound.
        _width = (int)Math.Ceiling(width);
        _height = (int)Math.Ceiling(height);

        PrepareBound();
    }


    public override void UpdateTopology()
    {
        // Does nothing until the topology object exists and is initialised.
        if (Tob is not { IsInit: true })
        {
            return;
        }

        foreach (var winding in Windings)
        {
            // Every winding gets the same state colour. Any state other than NotVoltaged or
            // Grounded puts each winding back to its own default.
            winding.Color = Tob.TopologyState switch
            {
                TmTopologyState.NotVoltaged => ColorIsNotVoltaged,
                TmTopologyState.Grounded => ColorIsGrounded,
                _ => winding.ColorDefault
            };
        }
    }


    public override void HandleCustomizationIfNeeded(SchemeCustomization customization)
    {
        // A specific customization that does not match this element is ignored.
        if (customization.IsSpecific && !DoesSpecificCustomizationMatch(customization))
        {
            return;
        }

        // NotVoltaged and Grounded customizations set element-wide colours, not winding colours,
        // and end processing.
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
            // A non-specific customization applies only to windings whose voltage level name
            // matches, ignoring case. A specific one applies to every winding unless it names a
            // non-empty voltage level that differs from the winding's.
            if ((!customization.IsSpecific || !string.IsNullOrEmpty(customization.VoltageLevel) &&
                 !customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Name)) &&
                (customization.IsSpecific || !customization.VoltageLevel.EqualsIgnoreCase(winding.VoltageLevel?.Name)))
            {
                continue;
            }

            winding.ColorDefault = customization.Color;
            // The current colour is reset straight away, so any topology colour is overwritten
            // until the next UpdateTopology.
            winding.Color = winding.ColorDefault;
        }
    }


    public override void UpdateForHighlightMode(bool isHighlightActive)
    {
        foreach (var winding in Windings)
        {
            // Turning highlight off restores the default colour, not a topology colour.
            winding.Color = isHighlightActive ? Scene.InvertedBgColorTransparent : winding.ColorDefault;
        }
    }


    public override void Paint(SKCanvas canvas)
    {
        // One stroke paint is shared by the local functions below. Each sets the winding's colour
        // before drawing. Coordinates are relative to the symbol's centre at the origin.
        using var paint = new SKPaint();
        paint.IsStroke = true;

        UpdatePaintWeight(paint);

        if (IsAutoTransformer)
        {
            switch (WindingsCount)
            {
                case 2:
                    // Winding 0 has no circle. It is the curve from the circle's right edge up to
                    // a stub above it, which gives the 2r+14 height from Resize.
                    PaintWinding(1, 0, 0);
                    PaintAutoWinding(0, 0, 0, new AutoWindingCurve
                    {
                        Start = new Xy(_windingRadius, 0),
                        End = new Xy(0, -(_windingRadius + 7)),
                        Control = new Xy(_windingRadius, -20),
                        ConnectorSize = 7
                    });
                    break;

                case 3 when Mode.HasFlag(Modus.TransformerModes.AutoN):
                    // Two circles stacked vertically, with the curve anchored on the upper one.
                    PaintWinding(1, 0, -_windingCenter);
                    PaintWinding(2, 0, _windingCenter);
                    PaintAutoWinding(0, 0, -_windingCenter, new AutoWindingCurve
                    {
                        Start = new Xy(_windingRadius, 0),
                        End = new Xy(0, -(_windingRadius + 9)),
                        Control = new Xy(_windingRadius, -22),
                        ConnectorSize = 5
                    });
                    break;

                case 3:
                    PaintWinding(1, _windingCenter, 0);
                    PaintWinding(2, -_windingCenter, 0);
                    PaintAutoWinding(0, 0, 0, new AutoWindingCurve
                    {
                        Start = new Xy(_windingRadius + _windingCenter, 0),
                        End = new Xy(0, -(_windingRadius + 13)),
                        Control = new Xy(_windingRadius + _windingCenter, -26),
                        ConnectorSize = 9
                    });
                    break;

                case 4:
                    // The top circle sits one radius plus 3 above the origin, and its connector is
                    // shifted up 2. The other two sit side by side below it.
                    PaintWinding(1, 0, -(_windingRadius + 3), 0, -2);
                    PaintWinding(2, _windingCenter, 0);
                    PaintWinding(3, -_windingCenter, 0);
                    PaintAutoWinding(0, 0, -(_windingRadius + 3), new AutoWindingCurve
                    {
                        Start = new Xy(_windingRadius, 0),
                        End = new Xy(0, -(_windingRadius + 9)),
                        Control = new Xy(_windingRadius, -22),
                        ConnectorSize = 5
                    });
                    break;

                case 5:
                    // Four circles: top, bottom, and two sides pushed out by a further radius,
                    // whose connectors shift 3 to the left.
                    PaintWinding(1, 0, -_windingCenter);
                    PaintWinding(2, _windingCenter + _windingRadius, _windingCenter, -3);
                    PaintWinding(3, 0, _windingCenter);
                    PaintWinding(4, -(_windingCenter + _windingRadius), _windingCenter, -3);
                    PaintAutoWinding(0, 0, -_windingCenter, new AutoWindingCurve
                    {
                        Start = new Xy(_windingRadius, 0),
                        End = new Xy(0, -(_windingRadius + 9)),
                        Control = new Xy(_windingRadius, -22),
                        ConnectorSize = 5
                    });
                    break;
            }
        }
        else
        {
            switch (WindingsCount)
            {
                case 1:
                    // One circle with horizontal stubs on both sides, using the connector size of
                    // 5 set in Resize. Subtype 2 adds a stub on top.
                    PaintWinding(0, 0, 0);
                    canvas.DrawLine(-_windingRadius, 0, -(_windingRadius + _connectorSize), 0, paint);
                    canvas.DrawLine(_windingRadius, 0, _windingRadius + _connectorSize, 0, paint);

                    if (Subtype == 2)
                    {
                        canvas.DrawLine(0, -_windingRadius, 0, -(_windingRadius + _connectorSize), paint);
                    }
                    break;

                case 2:
                    PaintWinding(0, _windingCenter, 0);
                    PaintWinding(1, -_windingCenter, 0);
                    break;

                case 3:
                    PaintWinding(0, 0, -(_windingRadius + 3));
                    PaintWinding(1, _windingCenter, 0);
                    PaintWinding(2, -_windingCenter, 0);
                    break;

                case 4 when Mode.HasFlag(Modus.TransformerModes.AutoN):
                    PaintWinding(0, 0, -_windingCenter);
                    PaintWinding(1, _windingCenter + _windingRadius, _windingCenter);
                    PaintWinding(2, 0, _windingCenter);
                    PaintWinding(3, -(_windingCenter + _windingRadius), _windingCenter);
                    break;

                case 4:
                    // A two-by-two grid of overlapping circles centred on the origin.
                    PaintWinding(0, _windingCenter, -_windingCenter);
                    PaintWinding(1, -_windingCenter, -_windingCenter);
                    PaintWinding(2, _windingCenter, _windingCenter);
                    PaintWinding(3, -_windingCenter, _windingCenter);
                    break;

                case 5:
                    PaintWinding(0, _windingCenter, -_windingCenter);
                    PaintWinding(1, -_windingCenter, -_windingCenter);
                    PaintWinding(2, _windingCenter + _windingRadius, _windingCenter, -3);
                    PaintWinding(3, 0, _windingCenter);
                    PaintWinding(4, -(_windingCenter + _windingRadius), _windingCenter, 3);
                    break;
            }
        }


        // Draws a quadratic curve from Start through Control to End, then a straight rise of
        // ConnectorSize, all offset by (x, y). For two Potent windings: (19,0), control (19,-20),
        // end (0,-26), stub up to (0,-33).
        void PaintAutoWinding(int id, float x, float y, AutoWindingCurve curve)
        {
            paint.Color = Windings[id].Color;
            using var pathConnector = new SKPath();
            pathConnector.MoveTo(x + curve.Start.X, y + curve.Start.Y);
            pathConnector.QuadTo(x + curve.Control.X, y + curve.Control.Y, x + curve.End.X, y + curve.End.Y);
            pathConnector.LineTo(x + curve.End.X, y + curve.End.Y - curve.ConnectorSize);
            canvas.DrawPath(pathConnector, paint);
        }


        // Draw order is circle, scheme glyph, tap arrow, connector. The offsets move only the
        // connector.
        void PaintWinding(int id, float x, float y, float connectorOffsetX = 0, float connectorOffsetY = 0)
        {
            paint.Color = Windings[id].Color;

            canvas.DrawCircle(x, y, _windingRadius, paint);

            PaintWindingScheme(Windings[id].Scheme, x, y);

            // In auto mode a circle shows the tap arrow of the previous winding in the list.
            // Circle 1 carries winding 0's arrow, and the last winding's own arrow is never drawn.
            if (IsAutoTransformer)
            {
                if (id > 0)
                {
                    PaintWindingTapArrow(Windings[id - 1].TapArrow, x, y);
                }
            }
            else
            {
                PaintWindingTapArrow(Windings[id].TapArrow, x, y);
            }

            PaintWindingConnector(Windings[id].Connector, x, y, connectorOffsetX, connectorOffsetY);
        }


        void PaintWindingScheme(Modus.WindingScheme scheme, float x, float y)
        {
            if (scheme == 0) // нет схемы - не рисуем
            {
                return;
            }

            // Glyph half-size: 5 for the Potent radius of 19 and 3 for the Tsn radius of 12.
            float d = _windingRadius > 15 ? 5 : 3;

            var rotate = -RotateAngle + 0f;

            // The glyph is drawn in a frame moved to the circle's centre and rotated by
            // -RotateAngle. Restore afterwards keeps that transform out of later drawing.
            canvas.Save();
            canvas.Translate(x, y);
            canvas.RotateDegrees((float)rotate);

            using var path = new SKPath();

            // Wye draws three spokes from the centre, and the two zero/neutral variants add a
            // fourth to the right. Delta is a closed triangle, and DeltaOpened leaves its base
            // open with short feet. ThreePhases draws three vertical bars 3 apart.
            switch (scheme)
            {
                case Modus.WindingScheme.Wye:
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + 0, 0 + d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 - d, 0 - d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + d, 0 - d);
                    break;

                case Modus.WindingScheme.Delta:
                    path.MoveTo(0 + 0, 0 - d);
                    path.LineTo(0 + d, 0 + d);
                    path.LineTo(0 - d, 0 + d);
                    path.Close();
                    break;

                case Modus.WindingScheme.WyeWithZero:
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + 0, 0 + d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 - d, 0 - d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + d, 0 - d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + d, 0 + 0);
                    break;

                case Modus.WindingScheme.DeltaOpened:
                    path.MoveTo(0 + 0, 0 - d);
                    path.LineTo(0 + d, 0 + d);
                    path.LineTo(0 + d - 3, 0 + d);
                    path.MoveTo(0 + 0, 0 - d);
                    path.LineTo(0 - d, 0 + d);
                    path.LineTo(0 - (d - 3), 0 + d);
                    break;

                case Modus.WindingScheme.ThreePhases:
                    path.MoveTo(0 - 3, 0 - d);
                    path.LineTo(0 - 3, 0 + d);
                    path.MoveTo(0 + 0, 0 - d);
                    path.LineTo(0 + 0, 0 + d);
                    path.MoveTo(0 + 3, 0 - d);
                    path.LineTo(0 + 3, 0 + d);
                    break;

                case Modus.WindingScheme.WyeWithNeutral:
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + 0, 0 + d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 - d, 0 - d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + d, 0 - d);
                    path.MoveTo(0 + 0, 0 + 0);
                    path.LineTo(0 + d, 0 + 0);
                    break;
            }

            canvas.DrawPath(path, paint);

            canvas.Restore();
        }


        void PaintWindingTapArrow(Modus.WindingTapArrow arrow, float x, float y)
        {
            if (arrow == 0) // нет стрелки - не рисуем
            {
                return;
            }

            // The arrow runs diagonally across the whole circle, from lower-left to upper-right.
            float d = _windingRadius;

            canvas.Save();

            canvas.Translate(x, y);
            canvas.RotateDegrees(-RotateAngle);

            // A separate grey paint hides the shared one, so arrows ignore the winding colour.
            using var paint = new SKPaint();
            paint.IsStroke = true;
            paint.Color = new SKColor(128, 128, 128);

            switch (arrow)
            {
                case Modus.WindingTapArrow.Linear:
                    canvas.DrawLine(-d, d, d, -d, paint);
                    Draw.DrawArrow(canvas, -d, d, d, -d, 6, false, paint);
                    break;

                case Modus.WindingTapArrow.NonLinear:
                    // NonLinear adds a short horizontal tail to the left of the arrow's start.
                    canvas.DrawLine(-d, d, d, -d, paint);
                    Draw.DrawArrow(canvas, -d, d, d, -d, 6, false, paint);
                    canvas.DrawLine(-(d + 5), d, -d, d, paint);
                    break;

                case Modus.WindingTapArrow.Tuning:
                    // Tuning swaps the arrowhead for a short cross tick at the upper end.
                    canvas.DrawLine(-d, d, d, -d, paint);
                    canvas.DrawLine(+d - 2, -d - 2, d + 2, -d + 2, paint);
                    break;
            }

            canvas.Restore();
        }


        void PaintWindingConnector(Modus.WindingConnector conn, float x, float y, float offsetX = 0,
            float offsetY = 0)
        {
            if (conn == 0) // нет вывода - не рисуем
            {
                return;
            }

            // The stub starts at the circle's edge in the given direction and reaches
            // _connectorSize beyond it. Unlike the glyph, it is not counter-rotated.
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
    }


    public override void PaintForNavigator(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.IsStroke = false;

        // Fills the bound with horizontal stripes, one per list entry, top to bottom in list
        // order. A height of 38 with two windings gives two stripes of 19.
        var h = Bound.Height / Windings.Count;
        for (var i = 0; i < Windings.Count; i++)
        {
            paint.Color = Windings[i].Color;
            canvas.DrawRect(Bound.Left, Bound.Top + h * i, Bound.Width, h, paint);
        }
    }


    /// <summary>
    /// Points are relative to the anchor passed to PaintAutoWinding.
    /// </summary>
    private struct AutoWindingCurve
    {
        public Xy Start { get; set; }

        public Xy Control { get; set; }

        public Xy End { get; set; }

        public float ConnectorSize { get; set; }
    }


    public class Winding
    {
        /// <summary>
        /// Связанное с обмоткой ВЛ
        /// </summary>
        public VoltageLevel VoltageLevel { get; set; }

        /// <summary>
        /// Baseline colour set by customization. Topology and highlight handling return Color to
        /// it.
        /// </summary>
        public SKColor ColorDefault { get; set; }

        /// <summary>
        /// Используемый цвет отрисовки
        /// </summary>
        public SKColor Color { get; set; }

        /// <summary>
        /// For connector, scheme and tap arrow, a value of 0 means nothing is drawn.
        /// </summary>
        public Modus.WindingConnector Connector { get; set; }

        public Modus.WindingScheme Scheme { get; set; }

        public Modus.WindingTapArrow TapArrow { get; set; }
    }
}
