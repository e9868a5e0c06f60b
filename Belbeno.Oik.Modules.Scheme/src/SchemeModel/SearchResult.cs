using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Результат поиска на схеме
/// </summary>
public class SearchResult {
    
    /// <summary>
    /// Элемент
    /// </summary>
    public Element Element { get; }
    
    /// <summary>
    /// Отображаемое представление TOB
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Текст результата поиска
    /// </summary>
    public string Text { get; }
    
    /// <summary>
    /// Релевантность совпадения
    /// </summary>
    public float Relevance { get; }

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// </summary>
    /// <param name="element">Элемент с результатом</param>
    /// <param name="text">Текст результата поиска</param>
    /// <param name="relevance">Релевантность совпадения</param>
    public SearchResult(Element element, string text = "", float relevance = 1f) {
        // The element must not be null, because the display name is read from it right away in the
        // constructor. That name is computed once here and does not follow later changes to the
        // element.
        Element = element;
        DisplayName = element.TobOrPseudo.GetDisplayName();
        Text = text;
        Relevance = relevance;
    }
}
