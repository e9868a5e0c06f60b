using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Util;

namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// Объект вывода элемента проектной модели.
/// </summary>
public class CimTerminal : CimElement
{
    #region Properties

    /// <summary>
    /// Идентификатор CIM-оборудования, к которому принадлежит вывод.
    /// </summary>
    public Guid EquipmentId { get; set; }
    /// <summary>
    /// Идентификатор CIM-элемента таблицы связей.
    /// </summary>
    public Guid ConnectivityNodeId { get; set; }

    /// <summary>
    /// Находится ли вывод под напряжением.
    /// </summary>
    public override bool IsVoltageConductive => true;
    /// <summary>
    /// Находится ли вывод под потенциалом земли.
    /// </summary>
    public override bool IsGroundConductive => true;

    /// <summary>
    /// Идентификаторы вспомогательного оборудования.
    /// </summary>
    public List<Guid> AuxiliaryEquipmentIds { get; } = new();

    #endregion
}
