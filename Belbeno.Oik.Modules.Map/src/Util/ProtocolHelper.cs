using System;

namespace Belbeno.Oik.Modules.Map.Util
{
    /// <summary>
    /// URL templates of the map settings may be written without a scheme ("//host/..." or
    /// "host/..."); such a template is given http, one with a scheme is kept as it is.
    /// </summary>
    public static class ProtocolHelper
    {
        public static string SetScheme(this string url)
        {
            if (string.IsNullOrEmpty(url) || url.Contains("://", StringComparison.Ordinal))
                return url;
            return "http://" + url.TrimStart('/');
        }
    }
}
