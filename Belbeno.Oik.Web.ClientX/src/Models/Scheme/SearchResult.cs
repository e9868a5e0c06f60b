/*
 * An immutable search hit that pairs a scheme Element with the matched text and a relevance score,
 * all set once in the constructor.
 */
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public class SearchResult
{
    public Element Element { get; }
    public string Text { get; }
    /// <summary>
    /// 0-1: высчитанная насколько совпадает запрос с найденным результатом</summary>
    public float Relevance { get; }

    public SearchResult(Element element, string text, float relevance)
    {
        Element = element;
        Text = text;
        Relevance = relevance;
    }
}
