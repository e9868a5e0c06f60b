/*
 * Draws a transformer as overlapping winding circles around the symbol centre. Resize sets the
 * winding radius from IsAuxTransformer and the integer width and height from WindingsCount and
 * IsAutoTransformer, then calls PrepareBound. Paint uses the same two settings to pick a layout,
 * and takes each circle's colour, scheme mark and tap arrow from Windings by index. Resize has to
 * run before Paint, because the radius fields used for drawing are set only there. Highlight mode
 * recolours the windings, and PaintForNavigator draws one coloured band per winding inside Bound.
 */
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Трансформатор
/// </summary>
public class Transformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
{
    private const float PotentWindingRadius = 19;
    private const float AuxWindingRadius = 12;

    private int _width;
    private int _height;

    /// <summary>
    /// Set only in Resize. Until then both are zero, so Paint would draw circles of radius zero.
    /// </summary>
    private float _windingRadius;
    /// <summary>
    /// Offset of the outer winding centres from the symbol centre: 16 for radius 19 and 9 for
    /// radius 12.
    /// </summary>
    private float _windingCenter;

    public override int Width => _width;

    public override int Height => _height;

    public override bool IsRotateEnabled => true;

    /// <summary>
    ///     Возможно отразить по горизонтали
    /// </summary>
    public override bool IsMirrorEnabled => true;

    /// <summary>
    /// Chooses the layout in both Resize and Paint, apart from Windings.Count, which only
    /// PaintForNavigator reads; every index a layout draws must exist in Windings.
    /// </summary>
    public byte WindingsCount { get; set; }

    public bool IsAutoTransformer { get; set; }

    public bool IsAuxTransformer { get; set; }

    /// <summary>
    /// Size depends on WindingsCount and IsAutoTransformer; a count with no case leaves width and
    /// height at zero.
    /// </summary>
    public void Resize()
    {
        // Aux windings use radius 12, others 19; centres sit 3 less than the radius from the
        // symbol centre so neighbouring circles overlap.
        _windingRadius = IsAuxTransformer ? AuxWindingRadius : PotentWindingRadius;
        _windingCenter = _windingRadius - 3;

        // Kept as float so that the 2.5 factor of the three-winding case survives until the final
        // rounding.
        var width = 0f;
        var height = 0f;

        if (IsAutoTransformer)
        {
            switch (WindingsCount)
            {
                case 2:
                    width = _windingRadius * 2;
                    // The extra 7 + 7 makes room for the curve end 7 above the circle top plus its
                    // 7-pixel connector; for radius 19 the size is 38 wide and 52 high.
                    height = _windingRadius * 2 + 7 + 7;

                    break;
                case 3:
                    width = _windingRadius * 2;
                    // Example for radius 19 with three auto windings: (38 - 3) * 2 + 9 + 5 = 84
                    // high, 38 wide.
                    height = (_windingRadius * 2 - 3) * 2 + 9 + 5;

                    break;
                case 4:
                    // Two side circles overlap by 3, so for radius 19 the width is (38 - 3) * 2 =
                    // 70.
                    width = (_windingRadius * 2 - 3) * 2;
                    height = (_windingRadius * 2 - 3) * 2 + 9 + 5;

                    break;
                case 5:
                    // Three circles side by side: (38 - 3) * 3 = 105 for radius 19, matching the
                    // side windings at x = ±35 in Paint.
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
                    // A single winding fills a square of one diameter: 38 by 38 for radius 19.
                    width = _windingRadius * 2;
                    height = _windingRadius * 2;

                    break;
                case 2:
                    width = _windingRadius * 2;
                    // Two circles stacked at ±16 span -35 to 35, giving 70 for radius 19.
                    height = (_windingRadius * 2 - 3) * 2;

                    break;
                case 3:
                    width = (_windingRadius * 2 - 3) * 2;
                    // The extra half circle height fits the top winding drawn above the pair; for
                    // radius 19 this gives (38 - 3) * 2.5 = 87.5, rounded up to 88.
                    height = (_windingRadius * 2 - 3) * 2.5f;

                    break;
                case 4:
                    // The side circles sit at ±(radius + 3), so for radius 19 they span ±41 and
                    // the width is (38 + 3) * 2 = 82.
                    width = (_windingRadius * 2 + 3) * 2;
                    height = (_windingRadius * 2 - 3) * 2;

                    break;
                case 5:
                    width = (_windingRadius * 2 - 3) * 3;
                    height = (_windingRadius * 2 - 3) * 2;

                    break;
            }
        }

        // Rounding up keeps fractional sizes such as 87.5 inside the integer bound.
        _width = (int)Math.Ceiling(width);
        _height = (int)Math.Ceiling(height);

        // Called after _width and _height are set, so the bound follows the new size.
        PrepareBound();
    }

    /// <summary>
    /// Left empty so that winding colours are only set from each winding, not from element
    /// topology.
    /// </summary>
    public override void UpdateTopology()
    {
    }

    /// <summary>
    /// Highlighting recolours every winding; turning it off restores each winding's own default
    /// colour.
    /// </summary>
    public override void UpdateForHighlightMode(bool isHighlightActive)
    {
        foreach (var winding in Windings)
        {
            winding.Color = isHighlightActive ? Scene.InvertedBgColorTransparent : winding.ColorDefault;
        }
    }

    public List<Winding> Windings { get; set; } = [];

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.IsStroke = true;

            // The stroke weight is set once here and shared by all circles, scheme marks and
            // curves drawn with this paint.
            UpdatePaintWeight(paint);

            // In an autotransformer winding 0 is the curved common part, so circles start at index
            // 1; ordinary transformers draw circles from index 0.
            if (IsAutoTransformer)
            {
                switch (WindingsCount)
                {
                    case 2:
                        // Windings must hold at least WindingsCount entries, or the index lookup
                        // throws.
                        DrawWinding(1, 0, 0);
                        DrawWindingCurve(0, 0, 0, new AutoWindingCurve
                        {
                            Start = new Xy(_windingRadius, 0),
                            End = new Xy(0, -(_windingRadius + 7)),
                            Control = new Xy(_windingRadius, -20),
                            ConnectorSize = 7
                        });

                        break;
                    case 3:
                        // Upper winding 1 and lower winding 2 sit at ∓16 for radius 19, and the
                        // curve of winding 0 leaves the upper circle.
                        DrawWinding(1, 0, -_windingCenter);
                        DrawWinding(2, 0, _windingCenter);
                        DrawWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve
                        {
                            Start = new Xy(_windingRadius, 0),
                            End = new Xy(0, -(_windingRadius + 9)),
                            Control = new Xy(_windingRadius, -22),
                            ConnectorSize = 5
                        });

                        break;
                    case 4:
                        DrawWinding(1, 0, -(_windingRadius + 3), 0, -2);
                        // Winding 1 sits above at -(radius + 3) with the curve attached to it;
                        // windings 2 and 3 sit right and left at ±16.
                        DrawWinding(2, _windingCenter, 0);
                        DrawWinding(3, -_windingCenter, 0);
                        DrawWindingCurve(0, 0, -(_windingRadius + 3), new AutoWindingCurve
                        {
                            Start = new Xy(_windingRadius, 0),
                            End = new Xy(0, -(_windingRadius + 9)),
                            Control = new Xy(_windingRadius, -22),
                            ConnectorSize = 5
                        });

                        break;
                    case 5:
                        DrawWinding(1, 0, -_windingCenter);
                        // For radius 19 the side circles are centred at x = ±35 and y = 16, so
                        // they touch the middle column from both sides.
                        DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, -3);
                        DrawWinding(3, 0, _windingCenter);
                        DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, -3);
                        DrawWindingCurve(0, 0, -_windingCenter, new AutoWindingCurve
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
                        DrawWinding(0, 0, 0);

                        break;
                    case 2:
                        DrawWinding(0, 0, -_windingCenter);
                        DrawWinding(1, 0, _windingCenter);

                        break;
                    case 3:
                        // The top winding sits at -(radius + 3), -22 for radius 19, above a
                        // side-by-side pair at x = ±16.
                        DrawWinding(0, 0, -(_windingRadius + 3));
                        DrawWinding(1, -_windingCenter, 0);
                        DrawWinding(2, _windingCenter, 0);

                        break;
                    case 4:
                        DrawWinding(0, 0, -_windingCenter);
                        DrawWinding(1, _windingRadius + 3, 0);
                        DrawWinding(2, 0, _windingCenter);
                        DrawWinding(3, -(_windingRadius + 3), 0);

                        break;
                    case 5:
                        // Two top circles at (±16, -16), two outer circles at (±35, 16) and one
                        // bottom circle at (0, 16) for radius 19.
                        DrawWinding(0, _windingCenter, -_windingCenter);
                        DrawWinding(1, -_windingCenter, -_windingCenter);
                        DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, -3);
                        DrawWinding(3, 0, _windingCenter);
                        DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, 3);

                        break;
                }
            }

            // Ends the drawing before the local functions below; they capture paint and canvas, so
            // they are only valid inside this using block.
            return;

            // Each winding takes its own colour, so one paint is recoloured before every circle.
            void DrawWinding(int id, float x, float y, float connectorOffsetX = 0, float connectorOffsetY = 0)
            {
                // Windings is indexed by position, so the list order must match the layout indices
                // used above.
                paint.Color = Windings[id].Color;

                canvas.DrawCircle(x, y, _windingRadius, paint);

                // The scheme mark is drawn after the circle with the same paint, so it takes this
                // winding's colour.
                DrawWindingScheme(Windings[id].Scheme, x, y);

                //  положение устройства регулирования под нагрузкой

                if (IsAutoTransformer)
                {
                    // In an autotransformer a circle with index id shows the tap arrow of the
                    // winding before it, so the arrow of the last winding is never drawn.
                    if (id > 0)
                    {
                        // The arrow of Windings[id - 1] is drawn inside circle id, so circle 1
                        // shows the arrow of the curved winding 0.
                        DrawWindingTapArrow(Windings[id - 1].TapArrow, x, y);
                    }
                }
                else
                {
                    DrawWindingTapArrow(Windings[id].TapArrow, x, y);
                }
            }

            void DrawWindingScheme(WindingScheme scheme, float x, float y)
            {
                if (scheme == WindingScheme.None)
                {
                    return;
                }

                // Smaller windings get a 3 pixel scheme mark instead of 5 so the mark stays inside
                // the circle.
                var windingRadius = _windingRadius > 15 ? 5 : 3;

                //  поставить схему обмотки по центру обмотки

                canvas.Save();

                // Moving the origin to the circle centre lets the path below use coordinates
                // around (0, 0).
                canvas.Translate(x, y);

                //  компенсация поворота
                canvas.RotateDegrees(-RotateAngle);

                using (var path = new SKPath())
                {
                    switch (scheme)
                    {
                        case WindingScheme.Wye:
                            //  звезда

                            path.MoveTo(0, 0);
                            // A star of three rays from the centre: one down, one up-left and one
                            // up-right.
                            path.LineTo(0, windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(-windingRadius, -windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(windingRadius, -windingRadius);

                            break;
                        case WindingScheme.Delta:
                            //  треугольник

                            path.MoveTo(0, -windingRadius);
                            // A closed triangle with its apex up and its base at the bottom of the
                            // mark.
                            path.LineTo(windingRadius, windingRadius);
                            path.LineTo(-windingRadius, windingRadius);

                            path.Close();

                            break;
                        // Drawn the same as WyeWithNeutral: a star with an extra horizontal ray.
                        case WindingScheme.WyeWithZero:
                            //  звезда

                            path.MoveTo(0, 0);
                            path.LineTo(0, windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(-windingRadius, -windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(windingRadius, -windingRadius);

                            path.MoveTo(0, 0);
                            // The fourth ray, to the right, is what sets this mark apart from the
                            // plain Wye star.
                            path.LineTo(windingRadius, 0);

                            break;
                        case WindingScheme.DeltaOpened:
                            //  треугольник с разомкнутой вершиной

                            path.MoveTo(0, -windingRadius);
                            path.LineTo(windingRadius, windingRadius);
                            // Each side ends in a 3-pixel stub along the base, so the base stays
                            // open in the middle; for size 5 the stubs end at x = ±2.
                            path.LineTo(windingRadius - 3, windingRadius);

                            path.MoveTo(0, -windingRadius);
                            path.LineTo(-windingRadius, windingRadius);
                            path.LineTo(-(windingRadius - 3), windingRadius);

                            break;
                        case WindingScheme.ThreePhases:
                            //  три линии

                            path.MoveTo(-3, -windingRadius);
                            path.LineTo(-3, windingRadius);

                            path.MoveTo(0, -windingRadius);
                            path.LineTo(0, windingRadius);

                            path.MoveTo(3, -windingRadius);
                            path.LineTo(3, windingRadius);

                            break;
                        case WindingScheme.WyeWithNeutral:
                            //  звезда с выведенной нулевой точкой

                            path.MoveTo(0, 0);
                            path.LineTo(0, windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(-windingRadius, -windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(windingRadius, -windingRadius);

                            path.MoveTo(0, 0);
                            path.LineTo(windingRadius, 0);

                            break;
                    }

                    // A scheme value with no case leaves the path empty, so nothing is drawn for
                    // it.
                    canvas.DrawPath(path, paint);
                }

                // Undoes the shift and counter-rotation, so the next circle is drawn in the
                // element's own coordinates.
                canvas.Restore();
            }

            // The curve runs from the circle's right side to a point above it, then a straight
            // connector of ConnectorSize pixels leads upward.
            void DrawWindingCurve(int id, float x, float y, AutoWindingCurve curve)
            {
                paint.Color = Windings[id].Color;

                using (var path = new SKPath())
                {
                    // Curve points are offsets from (x, y). With radius 19 in the two-winding case
                    // the curve runs from (19, 0) through control (19, -20) to (0, -26), and the
                    // connector goes up to (0, -33).
                    path.MoveTo(x + curve.Start.X, y + curve.Start.Y);
                    path.QuadTo(x + curve.Control.X, y + curve.Control.Y, x + curve.End.X, y + curve.End.Y);
                    path.LineTo(x + curve.End.X, y + curve.End.Y - curve.ConnectorSize);

                    canvas.DrawPath(path, paint);
                }
            }

            void DrawWindingTapArrow(WindingTapArrow arrow, float x, float y)
            {
                if (arrow == WindingTapArrow.None)
                {
                    return;
                }

                // Uses the full radius, unlike the scheme mark, so the diagonal runs between the
                // corners of the circle's bounding square, for example (-19, 19) to (19, -19).
                var windingRadius = _windingRadius;

                canvas.Save();

                canvas.Translate(x, y);
                // The tap arrow also cancels element rotation, so it always points up and to the
                // right on screen.
                canvas.RotateDegrees(-RotateAngle);

                // A separate grey paint keeps the arrow colour and the default hairline stroke
                // independent of the winding paint.
                using (var paint = new SKPaint())
                {
                    paint.IsStroke = true;
                    // The inner paint shadows the winding paint, so the arrow keeps a fixed
                    // mid-grey whatever the winding colour or highlight mode.
                    paint.Color = new SKColor(0x80, 0x80, 0x80);

                    switch (arrow)
                    {
                        case WindingTapArrow.Linear:
                            canvas.DrawLine(-windingRadius, windingRadius, windingRadius, -windingRadius, paint);
                            // Line and arrowhead share the same endpoints, so the head sits at the
                            // upper-right end of the diagonal.
                            Draw.DrawArrow(canvas, -windingRadius, windingRadius, windingRadius, -windingRadius, 6, false, paint);
                            break;

                        case WindingTapArrow.NonLinear:
                            //  линия

                            canvas.DrawLine(-windingRadius, windingRadius, windingRadius, -windingRadius, paint);

                            Draw.DrawArrow(canvas, -windingRadius, windingRadius, windingRadius, -windingRadius, 6, false, paint);

                            //  черта

                            canvas.DrawLine(-(windingRadius + 5), windingRadius, -windingRadius, windingRadius, paint);
                            break;

                        case WindingTapArrow.Tuning:
                            canvas.DrawLine(-windingRadius, windingRadius, windingRadius, -windingRadius, paint);
                            // A 4-by-4 crossbar across the upper-right end instead of an
                            // arrowhead: for radius 19 it runs from (17, -21) to (21, -17).
                            canvas.DrawLine(windingRadius - 2, -windingRadius - 2, windingRadius + 2, -windingRadius + 2, paint);
                            break;
                    }
                }

                canvas.Restore();
            }
        }
    }

    public override void PaintForNavigator(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            // Filled bands, not outlines, so the navigator shows winding colours as solid blocks.
            paint.IsStroke = false;

            // The bound is split into one equal horizontal band per winding; with no windings the
            // division gives an invalid height.
            var rectHeight = Bound.Height / Windings.Count;

            // Band i starts i band heights below Bound.Top; with a Bound height of 70 and two
            // windings, the bands are 35 high each, and the first winding's is on top.
            for (int i = 0; i < Windings.Count; i++)
            {
                paint.Color = Windings[i].Color;

                canvas.DrawRect(Bound.Left, Bound.Top + (rectHeight * i), Bound.Width, rectHeight, paint);
            }
        }
    }

    /// <summary>
    /// Per-winding drawing data. Color is what gets painted now, and ColorDefault is what highlight
    /// mode restores when it is turned off.
    /// </summary>
    public class Winding
    {
        public VoltageLevel VoltageLevel { get; set; }

        public SKColor ColorDefault { get; set; }

        public SKColor Color { get; set; }

        public WindingScheme Scheme { get; set; }

        public WindingTapArrow TapArrow { get; set; }
    }

    /// <summary>
    /// Byte-sized codes for the mark drawn at a winding's centre; None skips the mark.
    /// </summary>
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

    /// <summary>
    /// Byte-sized codes for the grey tap mark across a winding; None skips it.
    /// </summary>
    public enum WindingTapArrow : byte
    {
        None = 0,
        Linear = 1,
        NonLinear = 2,
        Tuning = 3
    }

    /// <summary>
    /// Curve points are offsets from the centre of the circle the curve belongs to, and
    /// ConnectorSize is the length of the straight upward tail after End.
    /// </summary>
    private struct AutoWindingCurve
    {
        public Xy Start { get; set; }

        public Xy Control { get; set; }

        public Xy End { get; set; }

        public float ConnectorSize { get; set; }
    }
}
