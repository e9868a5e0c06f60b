/*
 * Draws a fixed 8 by 48 chassis symbol that can be rotated but not mirrored: a vertical stroke
 * from y -19 to 19, with a drawout contact at y -24 facing up and one at y 24 facing down. Paint
 * works in local coordinates centred on the origin and uses the inherited Color for the stroke.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Chassis : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width
        {
            get
            {
                return 8;
            }
        }

        public override int Height
        {
            get
            {
                return 48;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return false;
            }
        }

        public override void Paint(SKCanvas canvas)
        {
            // The paint is created on each call and released by the using block, so no native
            // paint object outlives Paint.
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                canvas.DrawLine(0f, -19f, 0f, 19f, paint);

                Draw.DrawDrawoutContact(canvas, 0f, -24f, Util.DrawoutContacts.Up, paint);
                Draw.DrawDrawoutContact(canvas, 0f, 24f, Util.DrawoutContacts.Down, paint);
            }
        }
    }
}
