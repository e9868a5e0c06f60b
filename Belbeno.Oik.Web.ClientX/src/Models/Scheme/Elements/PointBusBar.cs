/*
 * Draws a busbar point whose radius follows the scheme's busbar weight, not the declared 5 by 5
 * box. The scheme settings pick one of two styles on every paint.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Шинная точка (для шинных сегментов)
/// </summary>
public class PointBusBar : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 5;

    public override int Height => 5;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        // стиль точек - с отбивкой (точка с белым кружком посередине)
        if (Scene.SchemeSettings.SchemePointBusBarStyle == SettingsSchemePointBusBarStyle.WithBorder)
        {
            // The outer radius is (weight + 2) / 2 and the inner radius is weight / 2. For
            // example, weight 4 gives radii 3 and 2, which leaves a 1-unit ring in the element
            // color around a background-colored center.
            var outterPointLayerWidth = (Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2f;
            var innerPointLayerWidth = Scene.SchemeSettings.SchemeBusBarWeight / 2f;

            using var paint = new SKPaint();

            paint.IsStroke = false;

            paint.Color = Color;
            canvas.DrawCircle(0, 0, outterPointLayerWidth, paint);

            paint.Color = Scene.BgColor;
            canvas.DrawCircle(0, 0, innerPointLayerWidth, paint);
        }
        // классический стиль - закрашенная точка нужного цвета без отбивки
        else
        {
            // The radius is (weight - 1) / 2, so weight 5 gives 2. The circle is painted in the
            // scene background color, not the element color.
            var pointLayerWidth = (Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2f;

            using var paint = new SKPaint();

            paint.Color = Scene.BgColor;
            paint.IsStroke = false;

            canvas.DrawCircle(0, 0, pointLayerWidth, paint);
        }
    }
}
