/*
 * Draws a backing image found by Hash in the scene's image store. The bytes are decoded on every
 * paint, and the bitmap is stretched over the rectangle from the origin to (X2 - X1, Y2 - Y1). A
 * missing entry, null content or bytes that fail to decode leave nothing drawn.
 */
using SkiaSharp;

using System.Diagnostics.CodeAnalysis;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Подложка: изображение
/// </summary>
public class Substrate : Element
{
    public override int Width => 0;
    public override int Height => 0;

    public override bool IsRotateEnabled => false;
    public override bool IsMirrorEnabled => false;

    public string Hash { get; set; } = string.Empty;

    public override void Paint(SKCanvas canvas)
    {
        if (Scene.Images.TryGetValue(Hash, out var containedImage)
            && containedImage.Content is not null)
        {
            using var bitmap = SKBitmap.Decode(new MemoryStream(containedImage.Content));
            if (bitmap is null)
                return;

            var dest = new SKRect(0, 0, X2 - X1, Y2 - Y1);

            canvas.DrawBitmap(bitmap, dest);
        }
    }
}
