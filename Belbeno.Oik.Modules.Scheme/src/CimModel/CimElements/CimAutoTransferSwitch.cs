/*
 * Draws an automatic transfer switch as a white filled box, 36 by 16 units around the origin, with
 * a bold black label centred inside it; the colors are fixed and ignore the element's Color.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements
{
    public class CimAutoTransferSwitch : CimElement, ICimXyElement, ICimDependableOnTopologyElement
    {
        private const float ContainerWidthRadius = 18;
        private const float ContainerHeightRadius = 8;
        
        public override CimClassId ClassId => CimClassId.CimSubstationContainer;
        public override int Width => 36;
        public override int Height => 16;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.White;
                paint.Style = SKPaintStyle.Fill;
                canvas.DrawRectInCenter(ContainerWidthRadius, ContainerHeightRadius, paint);

                paint.Color = SKColors.Black;
                paint.TextSize = 12;
                paint.IsAntialias = true;
                paint.Typeface = Draw.GetTypeface(isBold: true);
                paint.TextAlign = SKTextAlign.Center;
                paint.IsStroke = false;
                // The baseline sits at TextSize / 2 - 2 = 4, so the 12-unit text lands roughly
                // centred on the origin vertically.
                canvas.DrawText("АВР", 0, paint.TextSize / 2 - 2, paint);
            }
        }
    }
}
