using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// Database row for equipment. Name and Terminals may be null here; MapTo accepts both. ClassId
/// stays a raw int until mapping.
/// </summary>
public class CimEquipmentDto
{
    /// <summary>
    /// Идентификатор сущности в ИМ.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// Наименование сущности.
    /// </summary>
    public string Name { get; init; }
    /// <summary>
    /// Идентификатор объекта CIM модели.
    /// </summary>
    public int ClassId { get; init; }
    /// <summary>
    /// Массив выводов элемента.
    /// </summary>
    public Guid[] Terminals { get; set; }
    /// <summary>
    /// Идентификатор вспомогательного вывода для выполнения трассировок.
    /// </summary>
    public Guid? AuxTerminalId { get; init; }
}

public static class CimEquipmentExtensions
{
    /// <summary>
    /// Отображает DTO-объект оборудования CIM.
    /// </summary>
    /// <param name="dto">DTO-объект, полученный из базы данных.</param>
    /// <returns>Объект оборудования CIM.</returns>
    public static CimEquipment MapTo(this CimEquipmentDto dto)
    {
        // The int is cast to CimClassId without a range check, so codes with no named member pass
        // through unchanged.
        var eq = new CimEquipment
        {
            Id = dto.Id,
            Name = dto.Name ?? string.Empty,
            ClassId = (CimClassId)dto.ClassId
        };

        // With null Terminals the equipment simply has no regular terminals.
        if (dto.Terminals is not null)
            eq.TerminalIds.AddRange(dto.Terminals);
        // The auxiliary terminal is appended after the regular ones, so when present it is always
        // last in TerminalIds.
        if (dto.AuxTerminalId is not null)
            eq.TerminalIds.Add(dto.AuxTerminalId.Value);

        return eq;
    }
}
