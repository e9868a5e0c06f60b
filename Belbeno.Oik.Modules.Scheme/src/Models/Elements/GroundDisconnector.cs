/*
 * Draws the grounding disconnector symbol in the element's local coordinates: a three-bar earth
 * symbol on top, a short bar for the knives, and a lower lead ending in a bar. After the fixed
 * parts, it adds one state mark picked from a DeviceStatus built from TmReference, Bindings and
 * DefaultState, then optional manual-set and lock marks. The whole drawing is shifted up by 7.5
 * between a Save and a matching Restore, so the caller's canvas state comes back unchanged.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Разъединитель заземляющий
    /// </summary>
    public class GroundDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        #region Properties

        /// <summary>
        /// Height 31 matches the path's vertical span from -15.5 to 15.5, measured before the 7.5
        /// shift is applied.
        /// </summary>
        public override int Width => 12;

        public override int Height => 31;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Состояние по умолчанию 
        /// 0 - ВКЛ, 
        /// 1 - ОТКЛ
        /// </summary>
        public byte DefaultState { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Отрисовывает элемент на канвасе
        /// </summary>
        /// <param name="canvas"></param>
        public override void Paint(SKCanvas canvas)
        {
            // The status is rebuilt on every paint, so the marks follow the current telemetry each
            // time the scheme is redrawn.
            DeviceStatus ds = new DeviceStatus(TmReference, Bindings, DefaultState);

            // Everything drawn up to the final Restore, including the translation and any nested
            // save, is undone there; removing either call would leave the shift on the caller's
            // canvas.
            canvas.Save(); // Save #1
            // After this shift the top earth bar at -15.5 ends up at -23, and the lower lead end
            // at 15.5 ends up at 8.
            canvas.Translate(0, -7.5f); // точку вращения отодвигаем от верхнего заземления вверх
            using (SKPaint paint = new SKPaint())
            {
                using (SKPath path = new SKPath())
                {
                    paint.Color = Color;
                    paint.IsStroke = true;

                    // верхнее заземление:
                    path.MoveTo(-2, -15.5f);
                    path.LineTo(2, -15.5f);
                    path.MoveTo(-4, -12.5f);
                    path.LineTo(4, -12.5f);
                    path.MoveTo(-6, -9.5f);
                    path.LineTo(6, -9.5f);

                    // This stub joins the widest earth bar at -9.5 to the knife bar at -6.5.
                    path.MoveTo(0, -9.5f);
                    path.LineTo(0, -6.5f);

                    // ножи разъединителя:
                    path.MoveTo(-3, -6.5f);
                    path.LineTo(3, -6.5f);

                    // нижнее заземление:
                    path.MoveTo(0, 15.5f);
                    path.LineTo(0, 7.5f);
                    path.MoveTo(-3, 7.5f);
                    path.LineTo(3, 7.5f);

                    // The static outline is stroked first, so every state mark drawn afterwards
                    // lies on top of it.
                    canvas.DrawPath(path, paint);

                    // The branches exclude each other and are tested in order: unreliable,
                    // intermediate, failure, on, off. The first one that holds wins, so an
                    // unreliable status hides every other state mark.
                    if (ds.IsUnreliable)
                    {
                        Draw.DrawUnreliableMark(canvas, 0, 0, 6, this, paint);
                    }
                    else if (ds.IsIntermediate)
                    {
                        // Turning the canvas back by RotateAngle draws the intermediate diagonal
                        // in a frame that cancels the element's angle; Save #2 and its Restore
                        // keep that turn to this one line.
                        canvas.Save(); // Save #2
                        canvas.RotateDegrees((float)-RotateAngle);
                        canvas.DrawLine(-6, 6, 6, -6, paint);
                        canvas.Restore(); // Restore к #2
                    }
                    else if (ds.IsFailure)
                    {
                        // The two failure calls swap x and y (±6 against ±15.5), which places the
                        // mark either across or along the knives.
                        if (IsNotPerpendicular)
                        {
                            Draw.DrawFailureMark(canvas, -6, 15.5f, 6, -15.5f, this); // перпендикулярно ножам разъединителя
                        }
                        else
                        {
                            Draw.DrawFailureMark(canvas, -15.5f, 6, 15.5f, -6, this); // вдоль ножей разъединителя
                        }
                    }
                    else if (ds.IsOn)
                    {
                        // On is a line along the knife axis, from -5 to 5. Off, in the else
                        // branch, is a crosswise line from -6 to 6.
                        canvas.DrawLine(0, -5, 0, 5, paint); // по ножам разъединителя
                    }
                    else
                    {
                        canvas.DrawLine(-6, 0, 6, 0, paint); // перпендикулярно ножам разъединителя
                    }

                    // The manual-set and lock marks are separate ifs, not part of the chain above,
                    // so they can appear with any state and with each other. Both use the same
                    // anchor, and the lock mark is drawn later, so it lands on top.
                    if (ds.IsManuallySet)
                    {
                        if (IsNotPerpendicular)
                        {
                            Draw.DrawManuallySetMark(canvas, 6, 15.5f, this); // перпендикулярно ножам разъединителя
                        }
                        else
                        {
                            Draw.DrawManuallySetMark(canvas, 15.5f, 6, this); // вдоль ножей разъединителя
                        }
                    }

                    if (ds.IsOperLocked)
                    {
                        if (IsNotPerpendicular)
                        {
                            Draw.DrawOperLockMark(canvas, 6, 15.5f, this); // перпендикулярно ножам разъединителя
                        }
                        else
                        {
                            Draw.DrawOperLockMark(canvas, 15.5f, 6, this); // вдоль ножей разъединителя
                        }
                    }
                }
            }
            // Pairs with Save #1 and removes the -7.5 translation.
            canvas.Restore(); // Restore к #1
        }

        #endregion
    }
}
