/*
 * An immutable search request: the search text plus the case-sensitivity and whole-word options,
 * all fixed at construction.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme;
 
public class SearchInput
{
    public string SearchText { get; }
    public bool IsCaseSensitive { get; }
    public bool IsWholeWord { get; }

    public SearchInput(string searchText, bool isCaseSensitive, bool isWholeWord)
    {
        SearchText = searchText;
        IsCaseSensitive = isCaseSensitive;
        IsWholeWord = isWholeWord;
    }
}
