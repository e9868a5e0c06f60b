using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Topology.Util;

namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// Объект элемента проектной модели.
/// </summary>
public class CimEquipment : CimElement
{
    #region Properties

    /// <summary>
    /// Обозначение сущности.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Список идентификаторов вывода элемента.
    /// </summary>
    public List<Guid> TerminalIds { get; } = new();

    /// <summary>
    /// Статус ТС обозначения элемента на мнемосхеме.
    /// </summary>
    public TmStatus? TmStatus { get; set; }

    /// <summary>
    /// Находится ли оборудование в неконтролируемом состоянии.
    /// </summary>
    public override bool IsOutOfCircuit => HasGapPlacard || TmStatus != null && TmStatusUtil.IsDrawoutDisconnected(TmStatus);
    /// <summary>
    /// Находится ли оборудование под напряжением.
    /// </summary>
    public override bool IsVoltageConductive => !IsOutOfCircuit 
        && ( TmStatus is null || // не задан ТС -> оборудование проводит по умолчанию
             TmStatusUtil.IsConductive(TmStatus));
    /// <summary>
    /// Находится ли оборудование под потенциалом земли.
    /// </summary>
    public override bool IsGroundConductive => IsVoltageConductive && !IsTransformer;
    /// <summary>
    ///  Является ли оборудование коммутационным аппаратом.
    /// </summary>
    public bool IsSwitchEquipment => TmStatus != null ||
        (int)ClassId switch
        {
            101 or 103 or 104 or 106 or 107 or 109 or
            >= 137 and <= 142 or
            153 or 154 => true,
            _ => false
        };
    /// <summary>
    ///  Является ли оборудование трансформатором.
    /// </summary>
    public bool IsTransformer => ClassId is CimClassId.Transformator3 or CimClassId.VoltageTransformator;

    #endregion
}
