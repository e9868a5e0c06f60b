/*
 * Paints the valve discharger with earthing from fixed primitives and reads no device state. It
 * draws a centred rectangle with an inner line, an arrowed gap and two crossbars, leads above and
 * below, and an earth mark at y 20.
 */
using static System.Net.Mime.MediaTypeNames;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;


namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Магнитный разрядник с заземлением
/// </summary>
public class DischargerValveWithEarthing : Element, IXyElement, IDependableOnTopologyElement
{
    #region Public and private methods

    public override int Width => 16;

    public override int Height => 52;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        Draw.DrawRectInCenter(canvas, 4, 10, paint);
        // The inner line ends at y 10/3, where the arrowed gap and the first crossbar start; the
        // crossbars at 10/3 and 20/3 sit at one and two thirds of 10.
        canvas.DrawLine(0, -10, 0, 10f / 3, paint);
        Draw.DrawDischargerGapArrowDown(canvas, 0, 10f / 3, paint);
        canvas.DrawLine(-4, 10f / 3, 4, 10f / 3, paint);
        canvas.DrawLine(-4, 20f / 3, 4, 20f / 3, paint);
        canvas.DrawLine(0, -16, 0, -10, paint);
        // This line and the next form one lead from y 10 to 20, which ends on the earth mark.
        canvas.DrawLine(0, 16, 0, 10, paint);
        canvas.DrawLine(0, 16, 0, 20, paint);
        Draw.DrawEarth(canvas, 0, 20, paint);
    }

    #endregion
}
