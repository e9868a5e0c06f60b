/*
 * Draws a compensator as a circle of radius 16, which fills its 32 by 32 box, with two short
 * horizontal bars at its centre.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Compensator : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(
            SKCanvas canvas
        )
        {
            using (
                var pen = new SKPaint()
            )
            {
                pen.Color = Color;
                pen.IsStroke = true;
                UpdatePaintWeight(
                    pen
                );
                canvas.DrawCircle(
                    0,
                    0,
                    16,
                    pen
                );
                // The canvas is turned by -RotateAngle before the bars are drawn, so they come out
                // at the opposite of the element's rotation angle. The circle, drawn before the
                // turn, is round and looks the same at any angle.
                canvas.RotateDegrees(
                    -RotateAngle
                );
                // The bars are 10 units long and 4 apart, centred on the origin.
                canvas.DrawLine(
                    -5,
                    -2,
                    5,
                    -2,
                    pen
                );
                canvas.DrawLine(
                    -5,
                    2,
                    5,
                    2,
                    pen
                );
            }
        }
    }
}
