/*
 * Paints a bus-bar junction point whose look follows the scene's SchemePointBusBarStyle and
 * SchemeBusBarWeight. The Default style draws a ring as a disc in Color with a smaller disc in the
 * scene background colour over it. Any other style draws only a background-colour disc.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class PointBusBar : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 5;
        public override int Height => 5;
        public override bool IsRotateEnabled => false;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            if (Scene.SchemeSettings.SchemePointBusBarStyle == SettingsSchemePointBusBarStyle.Default)
            {
                // With weight 4 the outer radius is 3 and the inner radius is 2, which leaves a
                // one-unit ring in Color. The inner disc must be drawn second so that it covers
                // the centre.
                var outRadius = (Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2f;
                var inRadius = (Scene.SchemeSettings.SchemeBusBarWeight) / 2f;
                using (var paint = new SKPaint())
                {
                    paint.IsStroke = false;
                    paint.Color = Color;
                    canvas.DrawCircle(0, 0, outRadius, paint);
                    paint.Color = Scene.BgColor;
                    canvas.DrawCircle(0, 0, inRadius, paint);
                }
            }
            else
            {
                // With weight 5 the radius is 2, so the background disc is one unit narrower than
                // the weight.
                var centralRadius = (Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2f;
                using (var paint = new SKPaint())
                {
                    paint.Color = Scene.BgColor;
                    paint.IsStroke = false;
                    canvas.DrawCircle(0, 0, centralRadius, paint);
                }
            }
        }
    }
}
