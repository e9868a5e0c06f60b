/*
 * Paints a drawout breaker as an ordinary Breaker in the middle with drawout contacts at y -24 and
 * 24. Checkup and maintenance first draw the first contact halves; the rest then depends on the
 * scheme's drawout style setting. Any other status draws whole contacts, with leads stretched to y
 * ±19. PaintBreaker builds a temporary Breaker from this element's scene, colours, state,
 * rotation, scale and bindings, so the inner symbol shows the same status.
 */
using AppBaseNs.DataPresentation;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Выдвижной выключатель
/// </summary>
public class DrawoutBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    #region Properties, indexers

    /// <summary>
    /// Default state that is copied into both DeviceStatus and the inner Breaker.
    /// </summary>
    public byte DefaultState { get; set; } = 0;

    #endregion

    #region Public and private methods

    public override int Width => 16;

    public override int Height => 48;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;


    public override void Paint(SKCanvas canvas)
    {
        // True is passed as the last argument here, and the drawout flags tested below come from
        // this status.
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        if (status.IsDrawoutUnderCheckup || status.IsDrawoutUnderMaintenance)
        {
            Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.FirstHalf, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.FirstHalf, paint);

            // A style value other than Default or the two alternative ones falls through to the
            // last branch, which draws anything only for checkup.
            var drawoutStyle = Scene.SchemeSettings.SchemeDrawoutStyle;
            if (drawoutStyle == SettingsSchemeDrawoutStyle.Default)
            {
                // In the default style the breaker stays in place, and only the moving halves
                // of the contacts are added, with the special parts.
                PaintBreaker(canvas, Color);
                canvas.DrawLine(0, -8f, 0, -16f, paint);
                Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.SpecialLastHalf, paint);
                canvas.DrawLine(0, 8f, 0, 16f, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.SpecialLastHalf, paint);
                if (status.IsDrawoutUnderCheckup)
                    Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -6, paint);
            }
            else if (drawoutStyle == SettingsSchemeDrawoutStyle.Alternative || drawoutStyle == SettingsSchemeDrawoutStyle.AlternativeExtended)
            {
                // Maintenance is tested first, so it wins if both drawout flags are set.
                if (status.IsDrawoutUnderMaintenance)
                {
                    // The 5-unit shift applies to everything drawn after it in this method, moving
                    // the breaker and last contact halves aside from the first halves already
                    // drawn at x 0.
                    canvas.Translate(5, 0);
                    PaintBreaker(canvas, Color);
                    canvas.DrawLine(0, -8f, 0, -19f, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.LastHalf, paint);
                    canvas.DrawLine(0, 8f, 0, 19f, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.LastHalf, paint);
                }
                else if (status.IsDrawoutUnderCheckup)
                {
                    // For checkup, the leads stop at y ±14 instead of ±19 and the last contact
                    // halves are reversed.
                    PaintBreaker(canvas, Color);
                    canvas.DrawLine(0, -8f, 0, -14f, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.ReversedLastHalf, paint);
                    canvas.DrawLine(0, 8f, 0, 14f, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.ReversedLastHalf, paint);
                }
            }
            else if (status.IsDrawoutUnderCheckup)
            {
                PaintBreaker(canvas, SKColors.White);
            }
        }
        else
        {
            // This is the normal position: the contact overloads without a part argument are used,
            // and the leads reach y ±19 to meet them.
            PaintBreaker(canvas, Color);
            canvas.DrawLine(0, -8f, 0, -19f, paint); //растянул верхнюю линию выключателя
            Draw.DrawDrawoutContactUp(canvas, 0, -24f, paint);

            canvas.DrawLine(0, 8f, 0, 19f, paint); //растянул нижнюю линию выключателя
            Draw.DrawDrawoutContactDown(canvas, 0, 24f, paint);
        }
    }

    /// <summary>
    /// Draws the breaker symbol in the given colour, while state and bindings stay those of this
    /// element.
    /// </summary>
    private void PaintBreaker(SKCanvas canvas, SKColor color)
    {
        var breaker = new Breaker
        {
            Scene = Scene,
            Color = color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };
        // The bindings are added one by one through AddBinding, so the temporary Breaker resolves
        // the same status.
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.Paint(canvas);
    }

    #endregion
}
