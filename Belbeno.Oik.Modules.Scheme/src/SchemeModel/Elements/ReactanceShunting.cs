/*
 * Draws an earthing reactor by painting a temporary Reactance at the same origin and adding an
 * earth symbol at its lower end. Only Scene and Color are copied to the temporary element, so
 * nothing else from this element is passed to it.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Реактор заземляющий
    /// </summary>
    public class ReactanceShunting : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 32;

        public override int Height => 44;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                new Reactance
                {
                    Scene = Scene,
                    Color = Color
                }.Paint(canvas);
                // The earth symbol hangs at (0, 16), the bottom end of the reactor's lead.
                Draw.DrawEarth(canvas, 0, 16, paint);
            }
        } 

        #endregion
    }
}
