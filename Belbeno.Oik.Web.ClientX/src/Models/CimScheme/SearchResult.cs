namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// An element found by a search of the CIM scheme, with the text found and its relevance.
/// </summary>
public class SearchResult
{
    public Element Element { get; }
    public string Text { get; }
    public float Relevance { get; }

    public SearchResult(Element element, string text, float relevance)
    {
        Element = element;
        Text = text;
        Relevance = relevance;
    }
}
