namespace Belbeno.Oik.Topology.Models;

public class CimSubstationDto
{
    /// <summary>
    /// Идентификатор сущности в CIM.
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// Обозначение энергообъекта.
    /// </summary>
    public string Name { get; init; }
}

public static class CimSubstationExtensions
{
    /// <summary>
    /// Отображает DTO-объект энергообъекта CIM.
    /// </summary>
    /// <param name="dto">DTO-объект, полученный из базы данных.</param>
    /// <returns>Объект энергообъекта CIM.</returns>
    public static CimSubstation MapTo(this CimSubstationDto dto)
    {
        // A null Name from the database becomes an empty string, so CimSubstation.Name is never
        // null.
        return new CimSubstation
        {
            Id = dto.Id,
            Name = dto.Name ?? string.Empty
        };
    }
}
