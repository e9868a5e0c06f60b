using System;
using System.Collections.Generic;

namespace AppBaseNs.Interfaces
{
    /// <summary>The user tag lists document opened on one list (Guid.Empty: none), with its auto update toggle.</summary>
    public class TmTagListsContext
    {
        public Guid Id { get; set; }
        public bool IsAutoUpdateTagsValuesToggled { get; set; }
    }

    /// <summary>The document catalogue opened or saved with its tag filter (auto tags and custom tags by name).</summary>
    public class DocumentCatalogContext
    {
        public List<string> FilterAutoTags { get; set; }
        public List<string> FilterCustomTags { get; set; }
    }
}
