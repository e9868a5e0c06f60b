namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// Тип элемента в объекте.
/// </summary>
public enum TobBindingType
{
    /// <summary>
    /// Телесигнал состояния оборудования CIM.
    /// </summary>
    MainTmStatus = 4
}
