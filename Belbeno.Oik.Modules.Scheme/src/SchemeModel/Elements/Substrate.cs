/*
 * Draws a background image, looked up by Hash in Scene.Images, stretched over the rectangle from
 * (0,0) to (X2-X1, Y2-Y1). A missing entry, null content or bytes that fail to decode leave
 * nothing drawn.
 */
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Подложка
    /// </summary>
    public class Substrate : Element
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Hash-Код для загрузки из Scene.Images
        /// </summary>
        public string Hash { get; set; }

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            if (!Scene.Images.TryGetValue(Hash, out ImageCache imageCache)) return;
            if (imageCache.Content == null) return;
            // The bytes are decoded again on every paint, and SKBitmap.Decode returns null for
            // data it cannot read.
            using (var bitmap = SKBitmap.Decode(new System.IO.MemoryStream(imageCache.Content)))
            {
                if (bitmap == null) return;
                canvas.DrawBitmap(bitmap, SKRect.Create(0, 0, (X2 - X1), (Y2 - Y1)));
            }
        }
        #endregion
    }
}
