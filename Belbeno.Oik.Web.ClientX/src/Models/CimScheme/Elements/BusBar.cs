/*
 * Paints a bus bar as a stroked path in the element's Color, then marks each entry of
 * PointsOnBusBar with small filled circles. The scene's SchemePointBusBarStyle setting picks how
 * those circles look. The line comes from PrepareRelativePath rather than a fixed symbol, so Width
 * and Height are zero and rotation and mirroring are off. The circles are sized from
 * SchemeBusBarWeight and partly painted in Scene.BgColor, so they show as holes or rings in the
 * bar.
 */
using System.Collections.Generic;
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class BusBar : XyComplexElement, IDependableOnTopologyElement
    {
        #region Properties
        /// <summary>
        /// Points marked on top of the bar. The list object is created once and only its contents
        /// change. An empty list skips all point painting.
        /// </summary>
        public List<Util.Xy> PointsOnBusBar { get; } = new List<Util.Xy>();

        public override int Width => 0;
        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;
        #endregion

        #region Methods
        public override void Paint(SKCanvas canvas)
        {
            // An invalid element draws nothing, neither the line nor its points.
            if (!IsValid)
            {
                return;
            }
            using (var pen = new SKPaint())
            {
                using (var path = new SKPath())
                {
                    pen.IsStroke = true;
                    pen.Color = Color;
                    UpdatePaintWeight(pen);
                    PrepareRelativePath(path, includeX1Y1: false);
                    canvas.DrawPath(path, pen);
                }
            }
            if (PointsOnBusBar.Count == 0)
            {
                return;
            }
            // BusBar points:
            if (Scene.SchemeSettings.SchemePointBusBarStyle == SettingsSchemePointBusBarStyle.WithBorder)
            {
                // With weight 4, the outer disc has radius 3 in Color and the inner disc has
                // radius 2 in the background color, leaving a ring 1 unit wide. The inner disc
                // must be drawn second so it cuts into the outer one.
                var outerRadius = (Scene.SchemeSettings.SchemeBusBarWeight + 2) / 2f;
                var innerRadius = Scene.SchemeSettings.SchemeBusBarWeight / 2f;
                using (var pen = new SKPaint())
                {
                    pen.IsStroke = false;
                    foreach (var point in PointsOnBusBar)
                    {
                        pen.Color = Color;
                        canvas.DrawCircle(point.X, point.Y, outerRadius, pen);
                        pen.Color = Scene.BgColor;
                        canvas.DrawCircle(point.X, point.Y, innerRadius, pen);
                    }
                }
            }
            else
            {
                // Without a border, each point is a background-colored dot slightly narrower than
                // the bar. Weight 4 gives radius 1.5, a 3-unit dot inside a 4-unit stroke.
                var radius = (Scene.SchemeSettings.SchemeBusBarWeight - 1) / 2f;
                using (var pen = new SKPaint())
                {
                    pen.Color = Scene.BgColor;
                    pen.IsStroke = false;
                    foreach (var point in PointsOnBusBar)
                    {
                        canvas.DrawCircle(point.X, point.Y, radius, pen);
                    }
                }
            }
        }
        #endregion
    }
}
