/*
 * Holds the document catalog's filter state: a name filter, empty by default, and a tag list that
 * can be changed but never replaced.
 */
using Belbeno.Oik.Web.ClientX.Models.Documents;
using System.Collections.Generic;

namespace Belbeno.Oik.Web.ClientX.Models
{
    public class DocumentCatalogContext : PageContext
    {
        public string FilterName { get; set; } = string.Empty;
        public List<DocumentTag> FilterTags { get; } = [];
    }
}
