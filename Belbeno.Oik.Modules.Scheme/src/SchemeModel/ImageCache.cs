using System;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// An image stored once in the scheme (by its hash, as base64) and drawn by the elements naming that hash.
	/// </summary>
	public class ImageCache
	{
		public string Hash { get; }

		public byte[] Content { get; }

		public ImageCache(string hash, string b64)
		{
			Hash = hash;
			Content = Convert.FromBase64String(b64);
		}
	}
}
