/*
 * Draws a scheme image found under Hash in the scene's image store, decoding its bytes on each
 * paint and stretching the bitmap over the element's X1, Y1 to X2, Y2 extent. An unknown hash or
 * undecodable content draws nothing.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

public class Image : Element
{
    public string Hash { get; set; } = string.Empty;
    public override int Width => 0;
    public override int Height => 0;
    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        if (!Scene.Images.TryGetValue(Hash, out var image))
            return;

        using (var bitmap = SKBitmap.Decode(new System.IO.MemoryStream(image.Content)))
            if (bitmap != null)
                canvas.DrawBitmap(bitmap, SKRect.Create(X2 - X1, Y2 - Y1));
    }
}
