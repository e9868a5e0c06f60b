using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// Database row for a terminal. AuxEquipments may be null.
/// </summary>
public class CimTerminalDto
{
    /// <summary>
    /// Идентификатор сущности в CIM.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// Идентификатор CIM-оборудования.
    /// </summary>
    public Guid EquipmentId { get; init; }
    /// <summary>
    /// Идентификатор CIM-элемента таблицы связей.
    /// </summary>
    public Guid CnId { get; init; }
    /// <summary>
    /// Массив идентификаторов вспомогательного оборудования.
    /// </summary>
    public Guid[] AuxEquipments { get; init; }
}

public static class CimTerminalExtensions
{
    /// <summary>
    /// Отображает DTO-объект вывода CIM.
    /// </summary>
    /// <param name="dto">DTO-объект, полученный из базы данных.</param>
    /// <returns>Объект вывода CIM.</returns>
    public static CimTerminal MapTo(this CimTerminalDto dto)
    {
        // The row carries no class code, so every mapped terminal gets CimClassId.Terminal.
        var terminal = new CimTerminal
        { 
            Id = dto.Id,
            ClassId = CimClassId.Terminal,
            EquipmentId = dto.EquipmentId,
            ConnectivityNodeId = dto.CnId
        };

        // With null AuxEquipments, AuxiliaryEquipmentIds stays empty rather than null.
        if (dto.AuxEquipments is not null)
            terminal.AuxiliaryEquipmentIds.AddRange(dto.AuxEquipments);

        return terminal;
    }
}
