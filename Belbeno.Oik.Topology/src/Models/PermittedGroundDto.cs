using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Topology.Models;

public class PermittedGroundDto
{
    /// <summary>
    /// Идентификатор CIM-оборудования, разрешенного для заземления.
    /// </summary>
    public Guid EquipmentId { get; init; }
    /// <summary>
    /// Телесигнал цепи разрешения заземлять сторону оборудования.
    /// </summary>
    public int TmaStatus { get; init; }
    /// <summary>
    /// Состояние цепи разрешения заземлять сторону оборудования.
    /// </summary>
    public bool IsActive { get; init; }
}

public class PermittedGround
{
    /// <summary>
    /// Идентификатор CIM-оборудования, разрешенного для заземления.
    /// </summary>
    public Guid EquipmentId { get; init; }
    /// <summary>
    /// Телесигнал цепи разрешения заземлять сторону оборудования.
    /// </summary>
    public TmAddr TmAddr { get; init; }
    /// <summary>
    /// Состояние цепи разрешения заземлять сторону оборудования.
    /// </summary>
    public bool IsActive { get; init; }
}

public static class PermittedGroundExtensions
{
    public static PermittedGround MapTo(this PermittedGroundDto dto)
    {
        // TmaStatus is always read as a status signal address. CimTmBinding instead takes the
        // signal type from its row.
        var tmAddr = TmAddr.CreateFromTma(TmType.Status, dto.TmaStatus);

        return new PermittedGround
        {
            EquipmentId = dto.EquipmentId,
            TmAddr = tmAddr,
            IsActive = dto.IsActive
        };
    }
}
