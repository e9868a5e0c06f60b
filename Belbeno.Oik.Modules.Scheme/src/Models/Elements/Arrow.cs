/*
 * Defines a free line element with arrowheads, drawn between its end points with a configurable
 * weight, dash style, and single or double heads.
 */
using System;

using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Arrow : Element
    {
        public override int Width => 0;
        public override int Height => 0;
        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled { get { return false; } }

        public byte Weight { get; set; }
        public Modus.LineStyle Style { get; set; }
        public Modus.ArrowType ArrowType { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            // A Weight above 1 scales both the stroke width and the head size: weight 3 gives a
            // 3-wide stroke and an 18-unit head. Weights 0 and 1 keep the default stroke width and
            // a 6-unit head.
            float arrowSize = 6;
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                if (Weight > 1)
                {
                    paint.StrokeWidth = Weight;
                    arrowSize *= Weight;
                }
                canvas.DrawArrow(0, 0, X2 - X1, Y2 - Y1, arrowSize, false, paint);
                // Double also puts a head at the start point, pointing back toward it.
                if (ArrowType == Modus.ArrowType.Double)
                {
                    canvas.DrawReverseArrow(0, 0, X2 - X1, Y2 - Y1, arrowSize, false, paint);
                }

                // The dash effect is set only after the heads are drawn, so the heads stay solid.
                // Any style other than the three listed leaves the line solid.
                switch (Style)
                {
                    case Modus.LineStyle.Dash:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 6, 3 }, 0);
                        break;
                    case Modus.LineStyle.Dot:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 2, 3 }, 0);
                        break;
                    case Modus.LineStyle.DashDot:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 6, 3, 2, 3 }, 0);
                        break;
                }
                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }
}
