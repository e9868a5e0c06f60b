/*
 * Draws a draw-out chassis as upper and lower contacts joined by a bar, whose position shows the
 * device state read from DeviceStatus. The first halves of both contacts are drawn at x 0 in every
 * state. The second halves and the bar go at x 0 when the device is on, and shift to x Width (8)
 * when it is off; unreliable and malfunction states show the halves at x 0 without the bar. During
 * draw-out maintenance or check-up only the first halves appear; otherwise device marks are drawn
 * at x Width / 2.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Chassis : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 8;
        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public bool IsOnByDefault { get; set; }

        public override void Paint(
            SKCanvas canvas
        )
        {
            // Contact halves painted in every state, at y -24 (top) and y 24 (bottom), the edges
            // of the 48-unit height.
            void DrawDetailsEven(
                SKPaint paint
            )
            {
                Draw.DrawDrawoutContactUp(
                    canvas,
                    0,
                    -24,
                    Util.DrawoutContactParts.FirstHalf,
                    paint
                );
                Draw.DrawDrawoutContactDown(
                    canvas,
                    0,
                    24,
                    Util.DrawoutContactParts.FirstHalf,
                    paint
                );
            }

            // Contact halves whose position depends on the state. Passing Width instead of 0 moves
            // both halves together to the off position.
            void DrawDetailsOdd(
                float x,
                SKPaint paint
            )
            {
                Draw.DrawDrawoutContactUp(
                    canvas,
                    x,
                    -24,
                    Util.DrawoutContactParts.LastHalf,
                    paint
                );
                Draw.DrawDrawoutContactDown(
                    canvas,
                    x,
                    24,
                    Util.DrawoutContactParts.LastHalf,
                    paint
                );
            }

            // This is built with isIncludeDrawout: true, unlike CustomElement. The status is then
            // tested in a fixed order: draw-out maintenance or check-up, then unreliable,
            // malfunction and on.
            var status = new DeviceStatus(
                Scene,
                MainTmStatus,
                Bindings,
                IsOnByDefault,
                isIncludeDrawout: true
            );
            using (
                var pen = new SKPaint()
            )
            {
                pen.Color = Color;
                pen.IsStroke = true;
                UpdatePaintWeight(
                    pen
                );
                DrawDetailsEven(
                    pen
                );
                // Returning here skips the second halves, the bar and DrawDeviceMarks, so the
                // chassis shows only the fixed contact halves.
                if (
                    status.IsDrawoutUnderMaintenance
                    || status.IsDrawoutUnderCheckup
                )
                {
                    return;
                }
                if (
                    status.IsUnreliable
                )
                {
                    DrawDetailsOdd(
                        0,
                        pen
                    );
                    // Unreliable shows the second halves at x 0 with no bar, and draws the
                    // unreliable mark at the origin.
                    DrawUnreliableMark(
                        canvas,
                        status,
                        0,
                        0,
                        6,
                        default,
                        default
                    );
                }
                else if (
                    status.IsMalfunction
                )
                {
                    DrawDetailsOdd(
                        0,
                        pen
                    );

                    // Malfunction also leaves out the bar. The failure mark is given the points
                    // (-4, 19) and (4, -19), about the span the bar would cover.
                    DrawFailureMark(
                        canvas,
                        -4,
                        19,
                        4,
                        -19
                    );
                }
                else if (
                    status.IsOn
                )
                {
                    DrawDetailsOdd(
                        0,
                        pen
                    );
                    // On: the bar runs at x 0 from y -19 to 19, between the upper and lower
                    // contacts.
                    canvas.DrawLine(
                        0,
                        -19,
                        0,
                        19,
                        pen
                    );
                }
                else
                {
                    DrawDetailsOdd(
                        Width,
                        pen
                    );
                    // Off: the bar and the second halves sit at x Width, 8 units to the right,
                    // drawn apart from the fixed halves.
                    canvas.DrawLine(
                        Width,
                        -19,
                        Width,
                        19,
                        pen
                    );
                }
                // Width / 2 is integer division and gives 4 for Width 8. The marks are placed at
                // (4, 24) and (4, -24), midway between the two bar positions.
                DrawDeviceMarks(
                    canvas,
                    status,
                    Width / 2,
                    24,
                    Width / 2,
                    -24
                );
            }
        }
    }
}
