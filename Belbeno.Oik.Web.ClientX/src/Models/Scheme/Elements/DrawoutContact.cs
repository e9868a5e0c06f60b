/*
 * Paints a single drawout contact. The lower first half at y 8 and an upper lead from -8 to -2 are
 * always drawn. Under maintenance or checkup the method stops there. Otherwise the lower second
 * half is placed by state, and the status and device marks are added.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Контактное соединение для выкатных элементов
/// </summary>
public class DrawoutContact: Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 8;
    public override int Height => 16;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    #region "Props"
    
    public byte DefaultState { get; set; }
    #endregion

    public override void Paint(SKCanvas canvas)
    {
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            DrawHalfDown(paint, canvas);
            canvas.DrawLine(0, -8, 0, -2, paint);

            // The early return also skips DrawDeviceMarks, so these states show no marks.
            if (status.IsDrawoutUnderMaintenance || status.IsDrawoutUnderCheckup)
            {
                return;
            }

            if (status.IsUnreliable)
            {
                DrawHalfDownCenter(8, paint, canvas);
                DrawUnreliableMark(canvas, status, 0, 0, 6);
            }
            else if (status.IsMalfunction)
            {
                DrawHalfDownCenter(8, paint, canvas);
                DrawFailureMark(canvas, -4, 3, 4, -3);
            }
            else if (status.IsOn)
            {
                DrawHalfDownCenter(8, paint, canvas);
                // The line from -2 to 3 joins the upper lead to the engaged half at y 8. When off,
                // the half is raised to y 3 and left unjoined.
                canvas.DrawLine(0, -2, 0, 3, paint);
            }
            else
            {
                DrawHalfDownCenter(3, paint, canvas);
            }

            DrawDeviceMarks(canvas, status, 4, 8, 4, -8);
        }
    }

    /// <summary>
    /// The two helpers differ only in which half they draw. The first half is fixed at y 8, and the
    /// second half goes wherever the caller passes.
    /// </summary>
    private static void DrawHalfDown(SKPaint paint, SKCanvas canvas)
    {
        Draw.DrawDrawoutContactDown(canvas, 0, 8, Util.DrawoutContactParts.FirstHalf, paint);
    }

    private static void DrawHalfDownCenter(float y, SKPaint paint, SKCanvas canvas)
    {
        Draw.DrawDrawoutContactDown(canvas, 0, y, Util.DrawoutContactParts.LastHalf, paint);
    }
}
