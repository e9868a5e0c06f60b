/*
 * Draws a compensator as a circle of radius 16, filling the 32 by 32 box, with two short
 * horizontal bars inside.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Compensator : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            canvas.DrawCircle(0, 0, 16, paint);
            
            // Counter-rotates by RotateAngle so the two bars keep one on-screen orientation at any
            // element rotation. The circle is drawn before this because it looks the same at any
            // angle.
            canvas.RotateDegrees(-RotateAngle);
            
            canvas.DrawLine(-5, -2, 5, -2, paint);
            canvas.DrawLine(-5, 2, 5, 2, paint);
        }
    }
}
