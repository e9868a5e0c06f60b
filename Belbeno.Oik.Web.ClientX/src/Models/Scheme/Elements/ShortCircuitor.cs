/*
 * Draws an earthing switch by painting a temporary GroundDisconnector built from this element and
 * its bindings, then overlaying a state mark 7.5 units up. The overlay checks states in this
 * order. An unreliable state draws nothing. An intermediate state gets a rectangle turned to a net
 * 45 degrees, and a malfunction gets a rectangle in the failure color whose tilt depends on the
 * rotation. On and off each get a fixed rectangle.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Заземляющий разъединитель
/// </summary>
public class ShortCircuitor : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 12;
    public override int Height => 31;

    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public byte DefaultState { get; set; } = 0;

    public override void Paint(SKCanvas canvas)
    {
        DeviceStatus deviceStatus = new(Scene, MainTmStatus, Bindings, DefaultState);

        using var paint = new SKPaint();

        paint.Color = Color;

        // пришлось продублировать отрисовать 
        // "земли" - чтобы учитывать дополнительный наклон
        var disconnector = new GroundDisconnector
        {
            Scene = Scene,
            Color = Color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };

        // Bindings are copied so the inner switch computes its status from the same data as this
        // element.
        Bindings.ForEach(b => disconnector.AddBinding(b));

        disconnector.Paint(canvas);

        // This Save pairs with the final Restore, so the 7.5-unit shift does not carry over to
        // later drawing.
        canvas.Save();

        canvas.Translate(0, -7.5f);

        if (!deviceStatus.IsUnreliable)
        {
            if (deviceStatus.IsIntermediate)
            {
                canvas.Save();
                canvas.RotateDegrees(-RotateAngle + 45);
                Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                canvas.Save();

                // The malfunction tilt and offset are chosen per rotation. Angles 0 and 180 get a
                // net -RotateAngle + 30 turn, while 90 and every other angle get -RotateAngle +
                // 60. The (±2, ±3) shift changes sign from case to case. Any angle other than 0,
                // 90 or 180 takes the last branch.
                if (RotateAngle == 0)
                {
                    canvas.RotateDegrees(-RotateAngle + 30);
                    canvas.Translate(-2, -3);
                }
                else if (RotateAngle == 90)
                {
                    canvas.RotateDegrees(-RotateAngle + 60);
                    canvas.Translate(2, -3);
                }
                else if (RotateAngle == 180)
                {
                    canvas.RotateDegrees(-RotateAngle + 30);
                    canvas.Translate(2, 3);
                }
                else
                {
                    canvas.RotateDegrees(-RotateAngle + 60);
                    canvas.Translate(-2, 3);
                }

                // The rectangle is filled in the failure color, not the element color.
                using var paintFailure = new SKPaint();

                paintFailure.Color = Draw.ColorFailure;
                paintFailure.IsStroke = false;

                Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paintFailure);
                canvas.Restore();
            }
            else if (deviceStatus.IsOn)
            {
                Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
            }
            else
            {
                Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
            }
        }
        canvas.Restore();
    }
}
