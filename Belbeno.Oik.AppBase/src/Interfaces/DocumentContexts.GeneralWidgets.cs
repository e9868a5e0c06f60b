using System;
using System.Collections.Generic;

namespace AppBaseNs.Interfaces
{
    /// <summary>The document catalogue opened or saved with its tag filter (auto tags and custom tags by name).</summary>
    public class DocumentCatalogContext
    {
        public List<string> FilterAutoTags { get; set; }
        public List<string> FilterCustomTags { get; set; }
    }
}
