namespace Belbeno.Oik.Modules.Map.V2Model;

/// <summary>
/// What a placemark is bound to; each member picks which editor or view handles the binding.
/// </summary>
public enum MapPlacemarkBindingType
{
    /// <summary>
    /// Незафиксированный тип
    /// </summary>
    Unknown,

    /// <summary>
    /// Технологический параметр
    /// </summary>
    TechParam,

    /// <summary>
    /// Значение параметра ТМ
    /// </summary>
    TmTag,

    /// <summary>
    /// Документ
    /// </summary>
    Document,
    
    /// <summary>
    /// Оборудование
    /// </summary>
    Equipment,
    
    /// <summary>
    /// Технологический процесс
    /// </summary>
    Process
}
