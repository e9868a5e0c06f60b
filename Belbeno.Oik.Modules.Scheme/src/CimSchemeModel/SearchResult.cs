using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// One element found by the CIM scheme's search, with the text that matched and its relevance.
/// </summary>
public class SearchResult
{
    public Element Element { get; }

    public string DisplayName { get; }

    public string Text { get; }

    public float Relevance { get; }

    public SearchResult(Element element, string text, float relevance)
    {
        Element = element;
        DisplayName = element.DisplayName;
        Text = text;
        Relevance = relevance;
    }
}
