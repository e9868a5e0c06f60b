/*
 * Draws a transformer symbol as overlapping winding circles, optionally with an auto-winding
 * curve, and colours it from the topology state. Resize turns Mode and WindingsCount into the
 * radius, lead length, centre offset and integer size. Paint reads those same fields, so Resize
 * has to run after either input changes and before the next Paint. UpdateTopology rewrites each
 * winding's Color, and Paint then uses that colour for the winding's circle, scheme mark and lead.
 * Both Resize and Paint branch on the same flags and counts, so their layouts must be changed
 * together.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Because it implements IXyElement, the scene moves the canvas to X,Y before calling Paint, so
    /// every coordinate drawn here is relative to that centre point.
    /// </summary>
    public class Transformer : Element, IXyElement, IResizableElement, IDependableOnTopologyElement
    {
        /// <summary>
        /// Per-winding settings; Color is the colour currently shown and ColorDefault is used again
        /// when the topology shows no special state.
        /// </summary>
        public class Winding
        {
            public VoltageLevel VoltageLevel { get; set; }

            public SKColor ColorDefault { get; set; }

            public SKColor Color { get; set; }

            /// <summary>
            /// Picks the side of the circle that gets a lead line, or none; the line is drawn by
            /// DrawWindingConnector in Paint.
            /// </summary>
            public Modus.WindingConnector Connector { get; set; }

            /// <summary>
            /// Picks the mark drawn inside the circle; None leaves the circle empty.
            /// </summary>
            public Modus.WindingScheme Scheme { get; set; }
        }

        /// <summary>
        /// Set only by Resize, which rounds it up; it stays 0 until Resize first runs.
        /// </summary>
        private int _width;

        private int _height;

        /// <summary>
        /// Written by Resize and read by every drawing helper in Paint, so a Paint before any
        /// Resize draws zero-radius circles.
        /// </summary>
        private float _windingRadius;

        private float _connectorSize;

        /// <summary>
        /// Distance from the anchor to a circle centre along one axis; Paint places circles at plus
        /// or minus this value.
        /// </summary>
        private float _windingCenter;

        public override int Width
        {
            get
            {
                return _width;
            }
        }

        public override int Height
        {
            get
            {
                return _height;
            }
        }

        /// <summary>
        /// Lets the scene turn the canvas by RotateAngle before Paint; DrawWindingScheme then
        /// cancels that turn for the scheme marks only.
        /// </summary>
        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// When IsMirrored is set, the scene flips the canvas horizontally about the anchor after
        /// the rotation.
        /// </summary>
        public override bool IsMirrorEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Resize and Paint check the Sn, Auto and AutoN flags.
        /// </summary>
        public Modus.TransformerModes Mode { get; set; }

        /// <summary>
        /// Handled counts are 1 to 5 without Auto and 2 to 5 with Auto; any other value draws
        /// nothing.
        /// </summary>
        public byte WindingsCount { get; set; }

        /// <summary>
        /// Paint reads entries by position up to WindingsCount - 1, so a shorter list makes Paint
        /// throw on indexing.
        /// </summary>
        public List<Winding> Windings { get; set; }

        private const float PotentWindingRadius = 19f;

        private const float PotentConnectorSize = 7f;

        private const float TsnWindingRadius = 12f;

        private const float TsnConnectorSize = 3f;

        /// <summary>
        /// Sizes come from the mode and winding count and must match the layout used by Paint;
        /// counts with no case leave the size 0 by 0.
        /// </summary>
        public void Resize()
        {
            // Sn mode uses the small windings (radius 12, connector 3), and every other mode uses
            // radius 19 with connector 7.
            _windingRadius = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnWindingRadius : PotentWindingRadius;
            _connectorSize = Mode.HasFlag(Modus.TransformerModes.Sn) ? TsnConnectorSize : PotentConnectorSize;
            // A single winding always uses connector 5, whatever the mode.
            if (WindingsCount == 1)
                _connectorSize = PotentConnectorSize - 2f;
            // Centres sit radius - 3 from the middle, so neighbouring circles overlap by 6 units.
            // With radius 19 each centre is 16 out.
            _windingCenter = _windingRadius - 3f;

            // In auto mode a count of 1 has no case, so it also ends at 0 by 0.
            float width = 0, height = 0;
            if (Mode.HasFlag(Modus.TransformerModes.Auto))
            {
                switch (WindingsCount)
                {
                    case 2:
                        // The extra 7 + 7 height leaves room for the auto-winding curve and its
                        // 7-unit connector drawn above the circle.
                        width = _windingRadius * 2;
                        // With radius 19 this is 38 by 52: the circle bottom sits at +19 and the
                        // curve's connector ends at -33.
                        height = _windingRadius * 2 + 7f + 7f;
                        break;

                    case 3:
                        // AutoN with three windings stacks two circles vertically, giving 38 by 84
                        // at radius 19; the 9 and 5 match the curve end offset and connector
                        // length that Paint uses for this case.
                        if(Mode.HasFlag(Modus.TransformerModes.AutoN))
                        {
                            width = _windingRadius * 2;
                            height = (_windingRadius * 2 - 3f) * 2 + 9f + 5f;
                        }
                        else
                        {
                            // Two overlapping circles side by side take 2r - 3 each: with radius
                            // 19 that is 35 * 2 = 70 wide.
                            width = (_windingRadius * 2 - 3f) * 2;
                            // The 13 and 9 match the curve end offset and 9-unit connector drawn
                            // above the pair, giving 60 at radius 19.
                            height = _windingRadius * 2 + 13f + 9f;
                        }
                        break;

                    case 4:
                        // With radius 19 this gives 70 by 84.
                        width = (_windingRadius * 2 - 3f) * 2;
                        height = (_windingRadius * 2 - 3f) * 2 + 9f + 5f;
                        break;

                    case 5:
                        // Three overlapping circles across give 105 at radius 19, and the height
                        // is 84 as in the four-winding case.
                        width = (_windingRadius * 2 - 3f) * 3;
                        height = (_windingRadius * 2 - 3f) * 2 + 9f + 5f;
                        break;
                }
            }
            else
            {
                switch (WindingsCount)
                {
                    case 1:
                        // With radius 19 and the single-winding connector of 5, both sides come to
                        // 43; in Sn mode they come to 29.
                        width = _windingRadius * 2f + _connectorSize;
                        height = _windingRadius * 2f + _connectorSize;
                        break;
                    case 2:
                        // Two circles side by side give 70 by 38 at radius 19.
                        width = (_windingRadius * 2 - 3f) * 2;
                        height = _windingRadius * 2;
                        break;

                    case 3:
                        width = (_windingRadius * 2 - 3f) * 2;
                        // Three windings in a triangle take 2.5 overlapping diameters of height;
                        // with radius 19 that is 35 * 2.5 = 87.5, rounded up to 88.
                        height = (_windingRadius * 2 - 3f) * 2.5f;
                        break;

                    case 4:
                        if(Mode.HasFlag(Modus.TransformerModes.AutoN))
                        {
                            // AutoN places one circle above a row of three, giving 105 by 70 at
                            // radius 19.
                            width = (_windingRadius * 2 - 3f) * 3;
                            height = (_windingRadius * 2 - 3f) * 2;
                        }
                        else
                        {
                            // A 2 by 2 grid of overlapping circles, 70 by 70 at radius 19.
                            width = (_windingRadius * 2 - 3f) * 2;
                            height = (_windingRadius * 2 - 3f) * 2;
                        }
                        break;

                    case 5:
                        // Two circles on top and three below, 105 by 70 at radius 19.
                        width = (_windingRadius * 2 - 3f) * 3;
                        height = (_windingRadius * 2 - 3f) * 2;
                        break;
                }
            }

            // Rounded up so the whole drawing fits inside the integer bounds.
            _width = (int)Math.Ceiling(width);
            _height = (int)Math.Ceiling(height);
            
            // Runs after _width and _height are stored, so the bound is built from the new size.
            PrepareBound();
        }

        /// <summary>
        /// Windings get the topology colour when the element is not energized or is grounded, and
        /// otherwise return to their own default colours. Nothing changes when the reference is
        /// missing or not yet set up.
        /// </summary>
        public override void UpdateTopology()
        {
            // Empty means no topology colour was picked, which sends each winding back to its
            // default below.
            var color = SKColors.Empty;
            if (TobReference == null || !TobReference.IsInit) return;

            // Any state other than these two leaves color Empty.
            switch (TobReference.TopologyState)
            {
                case TmTopologyState.IsNotVoltaged:
                    color = Draw.ColorIsNotVoltaged;
                    break;
                case TmTopologyState.IsGrounded:
                    color = Draw.ColorIsGrounded;
                    break;
            }
            // Every list entry is recoloured, including the auto curve at index 0; a null Windings
            // list throws here once the reference is set up.
            foreach (var win in Windings)
            {
                win.Color = color == SKColors.Empty ? win.ColorDefault : color;
            }
        }

        /// <summary>
        /// Quadratic curve for an auto-transformer winding followed by a straight connector of
        /// ConnectorSize going up from the curve's end.
        /// </summary>
        private struct AutoWindingCurve
        {
            /// <summary>
            /// Start, Control and End are offsets from the x,y point passed to DrawAutoWinding, so
            /// the same shape can hang off any circle centre.
            /// </summary>
            public Util.Xy Start { get; set; }

            public Util.Xy Control { get; set; }

            public Util.Xy End { get; set; }

            public float ConnectorSize { get; set; }
        }

        public override void Paint(SKCanvas canvas)
        {
            // One paint is shared by all helpers and disposed when Paint returns.
            using (SKPaint paint = new SKPaint())
            {
                // Local helpers share one paint; each call sets the colour of its own winding
                // before drawing.
                void DrawAutoWinding(int id, float x, float y, AutoWindingCurve curve)
                {
                    // The auto curve takes its colour from its own winding entry, so topology
                    // colouring reaches it like any circle.
                    paint.Color = Windings[id].Color;

                    using (var path = new SKPath())
                    {
                        path.MoveTo(x + curve.Start.X, y + curve.Start.Y);
                        path.QuadTo(x + curve.Control.X, y + curve.Control.Y, x + curve.End.X, y + curve.End.Y);
                        // The connector is drawn upward from the curve end, toward negative y.
                        path.LineTo(x + curve.End.X, y + curve.End.Y - curve.ConnectorSize);

                        // Drawn as an outline because IsStroke is set before any helper is called;
                        // the local functions run only when called further down.
                        canvas.DrawPath(path, paint);
                    }
                }

                // Draws the circle, then the scheme mark, then the lead, all with the colour set
                // here.
                void DrawWinding(int id, float x, float y, float connectorOffsetX, float connectorOffsetY)
                {
                    paint.Color = Windings[id].Color;

                    canvas.DrawCircle(x, y, _windingRadius, paint);

                    DrawWindingScheme(Windings[id].Scheme, x, y);

                    DrawWindingConnector(Windings[id].Connector, x, y, connectorOffsetX, connectorOffsetY);
                }

                void DrawWindingScheme(Modus.WindingScheme scheme, float x, float y)
                {
                    // Returns before Save, so a winding with no scheme leaves the canvas state
                    // untouched.
                    if (scheme == Modus.WindingScheme.None) return;

                    // Radius 19 gets scheme marks 5 units wide and radius 12 gets marks 3 wide, so
                    // the marks fit inside the circle.
                    var schemeAxis = _windingRadius > 15 ? 5 : 3;

                    // Save and Restore keep the translate and counter-rotation local to this mark.
                    canvas.Save();
                    canvas.Translate(x, y);
                    // Cancels the element's rotation so scheme marks keep the same screen
                    // orientation while the circles turn with the element.
                    canvas.RotateDegrees(-RotateAngle);
                    using (var path = new SKPath())
                    {
                        switch (scheme)
                        {
                            // A Y shape: one stroke down from the centre and two diagonals up,
                            // since y grows downward in Skia.
                            case Modus.WindingScheme.Wye:
                                path.MoveTo(0, 0);
                                path.LineTo(0, schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(-schemeAxis, -schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(schemeAxis, -schemeAxis);
                                break;

                            // A closed triangle with its apex up at -axis and its base at +axis.
                            case Modus.WindingScheme.Delta:
                                path.MoveTo(0, -schemeAxis);
                                path.LineTo(schemeAxis, schemeAxis);
                                path.LineTo(-schemeAxis, schemeAxis);
                                path.Close();
                                break;

                            // The Wye shape plus a horizontal stroke to the right.
                            case Modus.WindingScheme.WyeWithZero:
                                path.MoveTo(0, 0);
                                path.LineTo(0, schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(-schemeAxis, -schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(schemeAxis, -schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(schemeAxis, 0);
                                break;

                            // Two triangle sides from the apex, each ending in a 3-unit foot
                            // turned inward, with the base left open; with axis 5 the feet run
                            // from x 5 to 2 and from -5 to -2.
                            case Modus.WindingScheme.DeltaOpened:
                                path.MoveTo(0, -schemeAxis);
                                path.LineTo(schemeAxis, schemeAxis);
                                path.LineTo(schemeAxis - 3, schemeAxis);
                                path.MoveTo(0, -schemeAxis);
                                path.LineTo(-schemeAxis, schemeAxis);
                                path.LineTo(-(schemeAxis - 3), schemeAxis);
                                break;

                            // Three vertical bars at a fixed 3-unit spacing; only their length
                            // follows the mark size.
                            case Modus.WindingScheme.ThreePhases:
                                path.MoveTo(-3f, -schemeAxis);
                                path.LineTo(-3f, schemeAxis);
                                path.MoveTo(0, -schemeAxis);
                                path.LineTo(0, schemeAxis);
                                path.MoveTo(3f, -schemeAxis);
                                path.LineTo(3f, schemeAxis);
                                break;

                            // Draws the same path as WyeWithZero.
                            case Modus.WindingScheme.WyeWithNeutral:
                                path.MoveTo(0, 0);
                                path.LineTo(0, schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(-schemeAxis, -schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(schemeAxis, -schemeAxis);
                                path.MoveTo(0, 0);
                                path.LineTo(schemeAxis, 0);
                                break;

                        }
                        canvas.DrawPath(path, paint);
                    }
                    canvas.Restore();
                }

                void DrawWindingConnector(Modus.WindingConnector conn, float x, float y, float offsetX, float offsetY)
                {
                    if (conn == Modus.WindingConnector.None) return;
                    // The offsets move only the connector, not the circle, so a lead can be nudged
                    // to meet neighbouring geometry.
                    x += offsetX;
                    y += offsetY;

                    switch (conn)
                    {
                        case Modus.WindingConnector.Up:
                            // Each lead starts on the circle edge and runs _connectorSize outward;
                            // with radius 19 and connector 7, Up runs from y - 19 to y - 26.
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

                paint.IsStroke = true;

                if (Mode.HasFlag(Modus.TransformerModes.Auto))
                {
                    switch (WindingsCount)
                    {
                        case 2:
                            // In auto mode index 0 is always the curve and the circles use indices
                            // 1 and up, so Windings needs WindingsCount entries.
                            DrawWinding(1, 0, 0, 0f, 0f);
                            // The curve leaves the circle's right edge at (19, 0) and ends above
                            // the centre at -26, and its 7-unit connector reaches -33, the top of
                            // the 52 height from Resize.
                            DrawAutoWinding(0, 0f, 0f, new AutoWindingCurve()
                            {
                                Start = new Util.Xy(_windingRadius, 0f),
                                End = new Util.Xy(0f, -(_windingRadius + 7f)),
                                Control = new Util.Xy(_windingRadius, -20f),
                                ConnectorSize = 7f
                            });
                            break;

                        case 3:
                            if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                            {
                                // With radius 19 the circles sit at y -16 and 16, and the curve
                                // hangs off the upper one, so its connector ends at -49 and the
                                // drawing spans -49 to 35, which is 84.
                                DrawWinding(1, 0, -_windingCenter, 0, 0f);
                                DrawWinding(2, 0, _windingCenter, 0, 0f);
                                DrawAutoWinding(0, 0, -_windingCenter, new AutoWindingCurve()
                                {
                                    Start = new Util.Xy(_windingRadius, 0f),
                                    End = new Util.Xy(0f, -(_windingRadius + 9f)),
                                    Control = new Util.Xy(_windingRadius, -22f),
                                    ConnectorSize = 5f
                                });
                            }
                            else
                            {
                                // The curve starts at the right circle's outer edge, 35 out, ends
                                // at -32 above the middle, and its 9-unit connector reaches -41.
                                DrawWinding(1, _windingCenter, 0, 0f, 0f);
                                DrawWinding(2, -_windingCenter, 0, 0f, 0f);
                                DrawAutoWinding(0, 0f, 0f, new AutoWindingCurve()
                                {
                                    Start = new Util.Xy(_windingRadius + _windingCenter, 0),
                                    End = new Util.Xy(0f, -(_windingRadius + 13f)),
                                    Control = new Util.Xy(_windingRadius + _windingCenter, -26f),
                                    ConnectorSize = 9f
                                });
                            }
                            break;

                        case 4:
                            // The top circle sits at -(radius + 3), -22 at radius 19, and its lead
                            // moves 2 units up; the curve hangs off this circle.
                            DrawWinding(1, 0, -(_windingRadius + 3f), 0, -2f);
                            DrawWinding(2, _windingCenter, 0, 0, 0);
                            DrawWinding(3, -_windingCenter, 0, 0, 0);
                            DrawAutoWinding(0, 0, -(_windingRadius + 3f), new AutoWindingCurve()
                            {
                                Start = new Util.Xy(_windingRadius, 0),
                                End = new Util.Xy(0f, -(_windingRadius + 9f)),
                                Control = new Util.Xy(_windingRadius, -22f),
                                ConnectorSize = 5f
                            });
                            break;

                        case 5:
                            DrawWinding(1, 0, -_windingCenter, 0, 0f);
                            // The outer lower circles sit a full radius beyond the centre offset,
                            // at x plus or minus 35 at radius 19, on the same row as the bottom
                            // middle circle.
                            DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, -3f, 0f);
                            DrawWinding(3, 0, _windingCenter, 0, 0f);
                            DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, -3f, 0f);
                            DrawAutoWinding(0, 0, -_windingCenter, new AutoWindingCurve()
                            {
                                Start = new Util.Xy(_windingRadius, 0f),
                                End = new Util.Xy(0f, -(_windingRadius + 9f)),
                                Control = new Util.Xy(_windingRadius, -22f),
                                ConnectorSize = 5f
                            });
                            break;
                    }
                }
                else
                {
                    switch (WindingsCount)
                    {
                        case 1:
                            // Index 0 is the only circle; the two side leads below are drawn
                            // whatever its Connector is, with the single-winding length of 5.
                            DrawWinding(0, 0, 0, 0f, 0f);
                            canvas.DrawLine(-_windingRadius, 0, -(_windingRadius + _connectorSize), 0, paint);
                            canvas.DrawLine(_windingRadius, 0, _windingRadius + _connectorSize, 0, paint);
                            // Subtype 2 adds a third lead on top of the single winding.
                            if (Subtype == 2)
                                canvas.DrawLine(0, -_windingRadius, 0, -(_windingRadius + _connectorSize), paint);
                            break;

                        case 2:
                            // Index 0 is the right circle and index 1 the left one, at plus and
                            // minus 16 with radius 19.
                            DrawWinding(0, _windingCenter, 0, 0f, 0f);
                            DrawWinding(1, -_windingCenter, 0, 0f, 0f);
                            break;

                        case 3:
                            // Index 0 sits on top at y -22 and spans -41 to -3; indices 1 and 2
                            // form the lower pair at y 0.
                            DrawWinding(0, 0, -(_windingRadius + 3f), 0f, 0f);
                            DrawWinding(1, _windingCenter, 0, 0f, 0f);
                            DrawWinding(2, -_windingCenter, 0, 0f, 0f);
                            break;

                        case 4:
                            if (Mode.HasFlag(Modus.TransformerModes.AutoN))
                            {
                                // Index 0 sits above a lower row of 1 on the right, 2 in the
                                // middle and 3 on the left.
                                DrawWinding(0, 0, -_windingCenter, 0f, 0f);
                                DrawWinding(1, _windingCenter + _windingRadius, _windingCenter, 0f, 0f);
                                DrawWinding(2, 0, _windingCenter, 0f, 0f);
                                DrawWinding(3, -(_windingCenter + _windingRadius), _windingCenter, 0f, 0f);
                            }
                            else
                            {
                                // The grid order is top right, top left, bottom right, bottom
                                // left.
                                DrawWinding(0, _windingCenter, -_windingCenter, 0f, 0f);
                                DrawWinding(1, -_windingCenter, -_windingCenter, 0f, 0f);
                                DrawWinding(2, _windingCenter, _windingCenter, 0f, 0f);
                                DrawWinding(3, -_windingCenter, _windingCenter, 0f, 0f);
                            }
                            break;

                        case 5:
                            // Indices 0 and 1 make the top pair; 2, 3 and 4 make the lower row
                            // from right to left.
                            DrawWinding(0, _windingCenter, -_windingCenter, 0f, 0f);
                            DrawWinding(1, -_windingCenter, -_windingCenter, 0f, 0f);
                            DrawWinding(2, _windingCenter + _windingRadius, _windingCenter, -3f, 0f);
                            DrawWinding(3, 0, _windingCenter, 0f, 0f);
                            // Lead offsets go inward toward the middle, -3 on the right winding
                            // and +3 on the left one.
                            DrawWinding(4, -(_windingCenter + _windingRadius), _windingCenter, 3f, 0f);
                            break;
                    }
                }
            }
        }
    }
}
