using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Topology.Models;

public class CimTmBindingDto
{ 
    /// <summary>
    /// Идентификатор схемы энергообъекта, код 62 -- оборудование CIM.
    /// </summary>
    public int TobScheme { get; init; }
    /// <summary>
    /// Идентификатор типа элемента в объекте.
    /// </summary>
    public int TobType { get; init; }
    /// <summary>
    /// Код элемента на мнемосхеме.
    /// </summary>
    public int TobObject { get; init; }
    /// <summary>
    /// Адрес ТСГА на вкладке (2) "Сигналы и события" проекта "ИКСУ.
    /// </summary>
    public int Tma { get; init; }
    /// <summary>
    /// Тип ТСГА на вкладке (2) "Сигналы и события" проекта "ИКСУ". 1 -- ТС.
    /// </summary>
    public int TmaType { get; init; }
}

public class CimTmBinding
{
    /// <summary>
    /// Идентификатор CIM-элемента.
    /// </summary>
    public Guid EquipmentId { get; init; }
    /// <summary>
    /// Адрес ТМ на вкладке (2) "Сигналы и события" проекта "ИКСУ".
    /// </summary>
    public TmAddr TmAddr { get; init; }
}

public static class CimTmBindingExtensions
{
    /// <summary>
    /// Преобразование DTO-объекта в объект привязок ТМ.
    /// </summary>
    /// <param name="dto">DTO-объект Dapper.</param>
    /// <returns>Объект привязки ТМ к CIM-элементу.</returns>
    public static CimTmBinding MapTo(this CimTmBindingDto dto)
    {
        // EquipmentId is built from TobScheme and TobObject only. Rows that differ just in TobType
        // therefore map to the same equipment. The signal type comes from TmaType.
        return new CimTmBinding
        {
            EquipmentId = GuidUtil.EncodeCimEquipment(dto.TobScheme, dto.TobObject),
            TmAddr = TmAddr.CreateFromTma((TmType)dto.TmaType, dto.Tma)
        };
    }
}
