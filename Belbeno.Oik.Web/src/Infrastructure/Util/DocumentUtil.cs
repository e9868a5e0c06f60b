/*
 * Lists two document types, Scheme and Report, in one shared static array.
 */
using Belbeno.Oik.Web.Infrastructure.Models;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    public static class DocumentUtil
    {
        public static readonly DocumentType[] SupportedTypes =
        {
            DocumentType.Scheme,
            DocumentType.Report
        };
    }
}
