namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// An image of the scheme file (its hash and base64 content), decoded once from base64 so the
/// image elements that name the hash draw its bytes.
/// </summary>
public class ImageCache
{
    public string Hash { get; }

    public byte[] Content { get; }

    public ImageCache(string hash, string base64)
    {
        Hash = hash;
        Content = Convert.FromBase64String(base64);
    }
}
