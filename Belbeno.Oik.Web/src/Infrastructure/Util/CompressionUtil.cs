/*
 * Returns a response-compression setup that registers Brotli and then Gzip providers and adds SVG
 * to the compressible MIME types.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.ResponseCompression;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    public static class CompressionUtil
    {
        public static Action<ResponseCompressionOptions> ConfigureCompressionOptions()
        {
            return options =>
            {
                options.Providers.Add<BrotliCompressionProvider>();
                options.Providers.Add<GzipCompressionProvider>();
                // Concat keeps every default MIME type and appends image/svg+xml.
                options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[] { "image/svg+xml" });
            };
        }
    }
}
