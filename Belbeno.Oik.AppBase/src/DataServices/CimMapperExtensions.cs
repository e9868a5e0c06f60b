/*
 * Builds CIM topology entities (substation, voltage level, bay and equipment nodes, plus a
 * topology source) from their DTOs, one extension method per type. Each method returns a new
 * object and copies only a few fields, with fallbacks for missing names.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices;

public static class CimMapperExtensions
{
    public static CimTopologySource MapToEntity(this MqttTopologySourceDto dto)
    {
        // The equipment info gets only its Id; no other equipment fields are filled here.
        return new CimTopologySource
        {
            Equipment = new CimEquipmentInfo
            {
                Id = dto.EquipmentId
            },
            AffectedEquipmentCount = dto.AffectedEquipmentCount,
            IsPortableSource = dto.IsSourcePortable
        };
    }
    
    public static CimSubstationNode MapToEntity(this CimSubstationNodeDto dto)
    {
        // A null Name falls back to Nkey, but an empty Name is kept.
        return new CimSubstationNode()
        {
            Id = dto.Id,
            Name = dto.Name ?? dto.Nkey,
            SchemeId = dto.HomeSchemeId
        };
    }
    
    public static CimVoltageLevelNode MapToEntity(this CimVoltageLevelNodeDto dto)
    {
        return new CimVoltageLevelNode()
        {
            Id = dto.Id,
            Name = dto.ModusKey,
            VoltageInVolts = dto.VoltageInVolts
        };
    }
    
    public static CimBayNode MapToEntity(this CimBayNodeDto dto)
    {
        // Name is a fixed label plus Nkey, so Nkey "12" gives "Присоединение 12", and a null Nkey
        // leaves only the label.
        return new CimBayNode()
        {
            Id = dto.Id,
            Name = "Присоединение " + dto.Nkey
        };
    }
    
    public static CimEquipmentNode MapToEntity(this CimEquipmentNodeDto dto)
    {
        // A null Name becomes an empty string, and the description comes from casting
        // SchemeItemType through ushort to ModusElement.
        return new CimEquipmentNode()
        {
            Id = dto.Id,
            ClassId = dto.ClassId,
            Name = dto.Name ?? string.Empty,
            SubstationId = dto.ZsubId,
            Description = ((ModusElement)(ushort)dto.SchemeItemType).GetDescription()
        };
    }
}
