/*
 * Paints a drawout disconnector as an ordinary Disconnector in the middle with drawout contacts at
 * y -24 and 24, using the same status and drawout-style branching as the drawout breaker.
 * PaintDisconnector builds a temporary Disconnector that copies this element's scene, colours,
 * state, rotation, scale and bindings. DetectStyle then chooses which disconnector style setting
 * to draw it with.
 */
using AppBaseNs.DataPresentation;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Выдвижной разъединитель
/// </summary>
public class DrawoutDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    #region Properties, indexers

    /// <summary>
    /// Default state that is copied into both DeviceStatus and the inner Disconnector.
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
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        // In checkup or maintenance, the first contact halves are drawn before the style-specific
        // parts.
        if (status.IsDrawoutUnderCheckup || status.IsDrawoutUnderMaintenance)
        {
            Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.FirstHalf, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.FirstHalf, paint);

            // A style value that is not handled falls to the last branch, which draws anything
            // only for checkup.
            var drawoutStyle = Scene.SchemeSettings.SchemeDrawoutStyle;
            if (drawoutStyle == SettingsSchemeDrawoutStyle.Default)
            {
                PaintDisconnector(canvas, Color);
                canvas.DrawLine(0, -8f, 0, -16f, paint);
                Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.SpecialLastHalf, paint);
                canvas.DrawLine(0, 8f, 0, 16f, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.SpecialLastHalf, paint);
                // The checkup mark is placed at y -8 here; the drawout breaker uses y -6.
                if (status.IsDrawoutUnderCheckup)
                    Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);
            }
            else if (drawoutStyle == SettingsSchemeDrawoutStyle.Alternative || drawoutStyle == SettingsSchemeDrawoutStyle.AlternativeExtended)
            {
                // Maintenance is tested first, so it wins if both drawout flags are set.
                if (status.IsDrawoutUnderMaintenance)
                {
                    // The 5-unit shift applies to everything drawn after it in this method, moving
                    // the disconnector and last contact halves aside from the first halves at x 0.
                    canvas.Translate(5, 0);

                    PaintDisconnector(canvas, Color);
                    canvas.DrawLine(0, -8f, 0, -19f, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.LastHalf, paint);
                    canvas.DrawLine(0, 8f, 0, 19f, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.LastHalf, paint);
                }
                else if (status.IsDrawoutUnderCheckup)
                {
                    // For checkup, the leads stop at y ±14 and the last contact halves are
                    // reversed.
                    PaintDisconnector(canvas, Color);
                    canvas.DrawLine(0, -8f, 0, -14f, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24f, DrawoutContactParts.ReversedLastHalf, paint);
                    canvas.DrawLine(0, 8f, 0, 14f, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24f, DrawoutContactParts.ReversedLastHalf, paint);
                }
            }
            else if (status.IsDrawoutUnderCheckup)
            {
                PaintDisconnector(canvas, SKColors.White);
            }
        }
        else
        {
            // This is the normal position: whole contacts are drawn, with leads from y ±8 to ±19.
            PaintDisconnector(canvas, Color);

            canvas.DrawLine(0, -8f, 0, -19f, paint); //растянул верхнюю линию выключателя
            Draw.DrawDrawoutContactUp(canvas, 0, -24f, paint);

            canvas.DrawLine(0, 8f, 0, 19f, paint); //растянул нижнюю линию выключателя
            Draw.DrawDrawoutContactDown(canvas, 0, 24f, paint);
        }
    }

    /// <summary>
    /// Draws the disconnector symbol in the given colour, with this element's state and bindings.
    /// </summary>
    private void PaintDisconnector(SKCanvas canvas, SKColor color)
    {
        var disconnector = new Disconnector
        {
            Scene = Scene,
            Color = color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower,
        };
        Bindings.ForEach(b => disconnector.AddBinding(b));
        // PaintCertainStyle takes the style from DetectStyle, not from the temporary disconnector.
        disconnector.PaintCertainStyle(canvas, DetectStyle());
    }

    /// <summary>
    /// A regime element uses the regime disconnector style setting; any other element uses the
    /// ordinary one.
    /// </summary>
    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        if (IsRegimeElement)
            return Scene.SchemeSettings.SchemeDisconnectorRegimeStyle;
        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }

    #endregion
}
