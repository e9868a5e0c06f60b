/*
 * Decodes Content on each paint and draws the bitmap scaled into a rectangle from the origin, X2 -
 * X1 wide and Y2 - Y1 high; a null Content or bytes that fail to decode draw nothing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class Image : Element
{
    public override int Width => 0;

    public override int Height => 0;

    public override bool IsRotateEnabled => false;

    public override bool IsMirrorEnabled => false;

    public byte[] Content { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        if (Content == null)
        {
            return;
        }
        using (var bitmap = SKBitmap.Decode(new System.IO.MemoryStream(Content)))
        {
            if (bitmap == null)
            {
                return;
            }
            canvas.DrawBitmap(bitmap, new SKRect(0, 0, X2 - X1, Y2 - Y1));
        }
    }
}
