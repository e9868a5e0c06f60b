namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Страница схемы
/// </summary>
public class SchemePage
{
    /// <summary>
    /// Идентификатор документа
    /// </summary>
    public int Id { get; }

    /// <summary>
    /// Название документа
    /// </summary>
    public string? Name { get; }

    /// <summary>
    /// Активный
    /// </summary>
    public bool IsActive { get; }

    /// <summary>
    /// Immutable page descriptor; isActive defaults to false, so only the page passed true is
    /// marked active.
    /// </summary>
    public SchemePage(int id, string? name, bool isActive = false)
    {
        Id = id;
        Name = name;
        IsActive = isActive;
    }
}
