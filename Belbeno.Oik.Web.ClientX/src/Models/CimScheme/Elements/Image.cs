/*
 * Draws a picture decoded from the Content bytes, stretched over the element's box. With no
 * content, or bytes SkiaSharp cannot decode, nothing is drawn.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Изображение
    /// </summary>
    public class Image : Element
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 0;

        /// <inheritdoc />
        public override int Height => 0;

        /// <inheritdoc />
        public override bool IsRotateEnabled => false;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            if (Content == null)
                return;

            // Decodes again on every paint. SKBitmap.Decode returns null for data it cannot read,
            // which the check below catches.
            using var image = SKBitmap.Decode(new MemoryStream(Content));
            if (image == null)
                return;
            // The target rectangle is X2 - X1 wide and Y2 - Y1 tall from the origin, so the
            // picture is scaled to the box; Width and Height of 0 play no part here.
            canvas.DrawBitmap(image, new SKRect(0, 0, X2 - X1, Y2 - Y1), null);
        }

        #endregion

        public byte[] Content { get; set; }
    }
}
