/*
 * Wraps a CIM class record from a data-service DTO as an immutable object with id, name and
 * category.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Cim.Data;

public class CimClassInfo {
    public int Id { get; }
    public string Name { get; }
    public CimClassCategoryId Category { get; }
    private CimClassInfo(int id, string name, CimClassCategoryId category) {
      Id = id;
      Name = name;
      Category = category;
    }
    /// <summary>
    /// The numeric DTO category is cast straight to the enum, so undefined values pass through
    /// unchanged.
    /// </summary>
    public CimClassInfo(CimClassDto dto) : this(dto.Id, dto.Name, (CimClassCategoryId)dto.Category) {
    }
    public override int GetHashCode() {
      return Id;
    }
}
