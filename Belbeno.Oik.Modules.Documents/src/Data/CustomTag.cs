using System;

namespace Belbeno.Oik.Modules.Documents.Data;

/// <summary>
/// Пользовательский тэг
/// </summary>
internal class CustomTag(Guid id, string name) : Tag(id, name)
{
    /// <summary>
    /// Id and Name come from dto through the primary constructor; ApplyData copies only IsTop.
    /// </summary>
    public CustomTag(TagDto dto)
        : this(dto.Id, dto.Name)
    {
        ApplyData(dto);
    }

    /// <summary>
    /// Установить значения из DTO
    /// </summary>
    public void ApplyData(TagDto dto)
    {
        IsTop = dto.IsTop;
    }
}
