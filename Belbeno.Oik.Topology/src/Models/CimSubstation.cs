namespace Belbeno.Oik.Topology.Models;

/// <summary>
/// MapTo never leaves Name null; it defaults to empty.
/// </summary>
public class CimSubstation
{
    /// <summary>
    /// Идентификатор сущности в CIM.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// Обозначение энергообъекта.
    /// </summary>
    public string Name { get; init; } = string.Empty;
}
