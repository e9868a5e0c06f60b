/*
 * Draws a metering point on a bus bar segment, sized from the scheme's bus bar weight and styled
 * by the scheme's point-bus-bar setting. The bordered style paints a coloured disc and then a
 * smaller background-coloured disc over it, which leaves a ring. Any other style paints only a
 * background-coloured disc that blanks a spot on the bar.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Одиночная точка учета на отрезке шины
    /// </summary>
    public class PointBusBar : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 5;

        public override int Height => 5;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            if (Scene.SchemeSettings.SchemePointBusBarStyle == AppBaseNs.DataPresentation.SettingsSchemePointBusBarStyle.WithBorder)
            {
                // Example: a bus bar weight of 4 gives an outer radius of 3 and an inner radius of
                // 2, so the ring is 1 unit wide.
                var radius = (Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2f;
                var radiusFree = (Scene.SchemeSettings.SchemeBusBarWeight) / 2f;
                using (var paint = new SKPaint())
                {
                    paint.IsStroke = false;
                    paint.Color = Color;
                    canvas.DrawCircle(0, 0, radius, paint);
                    // The background disc has to come second so that it covers the centre of the
                    // coloured one.
                    paint.Color = Scene.BgColor;
                    canvas.DrawCircle(0, 0, radiusFree, paint);
                }
            }
            else
            {
                // Example: a weight of 4 gives a radius of 1.5, which is a disc 3 units across.
                var radiusFree = (Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2f;
                using (var paint = new SKPaint())
                {
                    paint.Color = Scene.BgColor;
                    paint.IsStroke = false;
                    canvas.DrawCircle(0, 0, radiusFree, paint);
                }
            }
        }
        #endregion
    }
}
