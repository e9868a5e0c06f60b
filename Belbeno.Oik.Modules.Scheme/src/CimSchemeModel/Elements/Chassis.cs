/*
 * Draws a drawout chassis symbol, 8 wide and 48 tall, whose look follows a DeviceStatus built from
 * the scene, main telemetry status and bindings. Paint always draws the first half of the drawout
 * contacts at both ends. It stops there when the drawout is under maintenance or checkup.
 * Otherwise it draws the second contact halves and a state mark or bar, at x 0 for unreliable,
 * malfunction and on states, and at x 8 for the off state. Device marks are drawn in every state
 * that gets past that early return.
 */
using SkiaSharp;

using static Belbeno.Oik.Modules.Scheme.Model.Util;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Chassis : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;


        public bool IsOnByDefault { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(
                Scene,
                MainTmStatus,
                Bindings,
                IsOnByDefault,
                true
            );
            
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            // The first contact halves are drawn before the status checks, so they appear even in
            // the maintenance and checkup states.
            DrawFirstHalfContacts(paint);

            // In these states the second contact halves, the state mark and the device marks are
            // all skipped.
            if (deviceStatus.IsDrawoutUnderMaintenance || deviceStatus.IsDrawoutUnderCheckup)
                return;

            // Unreliable is tested before malfunction and on, so an unreliable device that also
            // reports on gets the unreliable mark, not the closed bar.
            if (deviceStatus.IsUnreliable)
            {
                DrawLastHalfContacts(0, paint);

                DrawUnreliableMark(canvas, deviceStatus,
                    0f, 0f, 6f);
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawLastHalfContacts(0, paint);

                DrawFailureMark(canvas,
                    -4, 19, 4, -19);
            }
            else if (deviceStatus.IsOn)
            {
                DrawLastHalfContacts(0, paint);

                // The closed bar spans y -19 to 19, inside the contact ends at y ±24.
                canvas.DrawLine(0, -19, 0, 19, paint);
            }
            else
            {
                // In the off state the second contact halves and the bar move 8 units right, to
                // the element's right edge, since Width is 8.
                DrawLastHalfContacts(8, paint);

                canvas.DrawLine(8, -19, 8, 19, paint);
            }
            
            // Marks are anchored at (4, 24) and (4, -24), the horizontal middle of the 8-wide body
            // at its bottom and top ends.
            DrawDeviceMarks(canvas, deviceStatus,
                4, 24, 4, -24);
            // The return ends the drawing code before the local functions below, which use the
            // canvas captured from Paint.
            return;
            
            void DrawFirstHalfContacts(SKPaint paint)
            {
                // Первая половина выдвижных контактов с торцов
                Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.FirstHalf, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.FirstHalf, paint);
            }
                
            // x is 0 for the on, unreliable and malfunction states and 8 for the off state.
            void DrawLastHalfContacts(float x, SKPaint paint)
            {
                // Вторая половина выдвижных контактов с торцов
                Draw.DrawDrawoutContactUp(canvas, x, -24, DrawoutContactParts.LastHalf, paint);
                Draw.DrawDrawoutContactDown(canvas, x, 24, DrawoutContactParts.LastHalf, paint);
            }
        }
    }
}
