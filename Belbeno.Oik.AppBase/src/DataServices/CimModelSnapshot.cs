/*
 * Builds a snapshot of the CIM model from DTO collections. Build maps substation and equipment
 * DTOs into id-keyed dictionaries. It then passes all the DTOs to CimTreeParser to get the
 * substation hierarchy, and hands the three results to the private constructor. Build is the only
 * way to create an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Represents immutable snapshot of all CIM entities.
    /// </summary>
    public sealed class CimModelSnapshot
    {
        public IReadOnlyDictionary<Guid, CimSubstationNode> Substations { get; }

        public IReadOnlyDictionary<Guid, CimEquipmentNode> Equipment { get; }

        public IReadOnlyList<CimSubstationNode> Tree { get; }

        private CimModelSnapshot(
            IReadOnlyDictionary<Guid, CimSubstationNode> substations,
            IReadOnlyDictionary<Guid, CimEquipmentNode> equipment,
            IReadOnlyList<CimSubstationNode> tree)
        {
            Substations = substations;
            Equipment = equipment;
            Tree = tree;
        }

        public static CimModelSnapshot Build(
            IReadOnlyCollection<CimSubstationNodeDto> substationDtos,
            IReadOnlyCollection<CimBayNodeDto> bayDtos,
            IReadOnlyCollection<CimVoltageLevelNodeDto> voltageLevelDtos,
            IReadOnlyCollection<CimEquipmentNodeDto> equipmentDtos,
            IReadOnlyDictionary<Guid, IReadOnlyCollection<Guid>> transformerVoltageIds)
        {
            // 1. Mapping Entities
            var substations = substationDtos.ToDictionary(dto => dto.Id, dto => dto.MapToEntity());
            // Holds every equipment DTO, including coupling devices, lines and windings without
            // voltage ids, which the tree leaves out; ToDictionary throws on a duplicate Id.
            var equipment = equipmentDtos.ToDictionary(dto => dto.Id, dto => dto.MapToEntity());

            // 2. Building Tree
            // Передаємо словники DTO напрямую
            var treeNodes = CimTreeParser.Parse(
                substationDtos.ToList(),
                bayDtos.ToDictionary(dto => dto.Id, dto => dto),
                voltageLevelDtos.ToDictionary(dto => dto.Id, dto => dto),
                equipmentDtos.ToList(),
                transformerVoltageIds);

            // The tree nodes come from the parser's own MapToEntity calls, not from these two
            // dictionaries.
            return new CimModelSnapshot(substations, equipment, treeNodes);
        }
    }
}
