using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Modules.Documents.Models;

public static class DocumentTagExtensions
{
    /// <summary>
    /// Содержит ли список тегов конкретный фильтр.
    /// </summary>
    public static bool ContainsTag(this IEnumerable<DocumentTag> tags, DocumentTag filterTag)
    {
        // Uses tag equality, so type must match and name case is ignored.
        return tags.Any(tag => tag.Equals(filterTag));
    }

    /// <summary>
    /// Содержит ли список тегов ВСЕ теги из переданного списка фильтров.
    /// </summary>
    public static bool ContainsAllTags(this IEnumerable<DocumentTag> documentTags, IEnumerable<DocumentTag> filterTags)
    {
        // Materialised once, so the source is enumerated only once across all filters. An empty
        // filter list returns true.
        var list = documentTags.ToList();
        foreach (var filterTag in filterTags)
        {
            if (!list.Any(t => t.Equals(filterTag)))
                return false;
        }
        return true;
    }
}
