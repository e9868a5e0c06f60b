/*
 * Draws an arc discharger as two short leads facing each other across a gap at the origin, each
 * ending in a small hook toward +x. The top lead runs from the edge at y -8 to y -2 and the bottom
 * one from 8 to 2, matching Height 16. The 4-unit gap between them is left empty.
 */
using SkiaSharp;
using Belbeno.Oik.Web.ClientX.Util;
namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DischargerArc : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width
        {
            get
            {
                return 8;
            }
        }

        public override int Height
        {
            get
            {
                return 16;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return false;
            }
        }

        public override void Paint(
            SKCanvas canvas
        )
        {
            using (
                var pen = new SKPaint()
            )
            {
                using (
                    var path = new SKPath()
                )
                {
                    pen.Color = Color;
                    pen.IsStroke = true;
                    UpdatePaintWeight(
                        pen
                    );
                    path.MoveTo(       //0, -8
                        0,  //0
                        -8
                    );
                    path.LineTo(       //0, -2
                        0,  //0
                        -2
                    );
                    // The hook bends back toward the lead's own edge, to (2, -4). It is part of
                    // the same stroke because it uses LineTo.
                    path.LineTo(       //2, -4
                        2,  //2
                        -4
                    );
                    // MoveTo starts the bottom lead as a separate stroke, which mirrors the top
                    // one across y = 0.
                    path.MoveTo(       //0, 8
                        0,  //0
                        8
                    );
                    path.LineTo(       //0, 2
                        0,  //0
                        2
                    );
                    path.LineTo(       //2, 4
                        2,  //2
                        4
                    );
                    canvas.DrawPath(
                        path,
                        pen
                    );
                }
            }

        }
    }
}
