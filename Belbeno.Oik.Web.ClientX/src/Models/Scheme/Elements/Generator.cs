using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Генератор
    /// </summary>
    public class Generator : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            using (var path = new SKPath())
            {
                UpdatePaintWeight(paint);

                canvas.DrawCircle(0, 0, 13, paint);

                canvas.DrawLine(0, -13, 0, -19, paint);

                canvas.RotateDegrees(-RotateAngle);
                path.ArcTo(Util.Square(-3, 0, 3), -150, -210, false);
                path.ArcTo(Util.Square(3, 0, 3), -180, 210, false);
                canvas.DrawPath(path, paint);
            }
        }
    }
}
