namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Запрос специального типа для поиска
/// Например, всех элементов для указанного напряжения
/// </summary>
public class SearchSpecialQuery {
    
    /// <summary>
    /// Тип специального запроса
    /// </summary>
    public SearchSpecialQueryType Type { get; set; }
    
    /// <summary>
    /// Значение для специального запроса
    /// </summary>
    public int Value { get; set; }
}
