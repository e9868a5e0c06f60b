/*
 * Paints a substation as a circle of radius 16 centred on the origin. A filled background is drawn
 * when BgColor is set, then a stroked outline when Color is set, with the stroke width derived
 * from Weight and the scene's current scale.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Подстанция
/// </summary>
public class Substation : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 32;

    public override int Height => 32;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public byte Weight { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            //  фон
            if (BgColor != SKColor.Empty)
            {
                paint.Color = BgColor;
                paint.IsStroke = false;

                canvas.DrawCircle(0, 0, 16, paint);
            }

            //  обводка
            if (Color != SKColor.Empty)
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // Weight is passed both as is and multiplied by the scheme scale, so Weight 2 at
                // scale 1.5 gives 3 as the second value.
                Draw.SetStrokeWidth(paint, Weight, Weight * Scene.SchemeCurrentScale);

                canvas.DrawCircle(0, 0, 16, paint);
            }
        }
    }
}
