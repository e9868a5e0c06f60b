/*
 * Turns flat CIM DTOs into a tree of substations, voltage levels, bays and equipment. Parse walks
 * the equipment list once and finds each item's substation. It creates voltage level and bay nodes
 * on first use through two lookup dictionaries keyed by parent node and id, so each parent gets
 * one node per id. Items whose substation, voltage level or bay cannot be resolved land under
 * dummy nodes. The finished tree is sorted in place: voltage levels by voltage, highest first, and
 * bays by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;   // для CimClassId

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Парсер для построения Иерархии объектов CIM
    /// Шлях:
    /// CimSubstationNode
    ///  └ CimVoltageLevelNode
    ///     └ CimBayNode
    ///        └ CimEquipmentNode
    /// </summary>
    public static class CimTreeParser
    {
        public static IReadOnlyList<CimSubstationNode> Parse(
            IReadOnlyList<CimSubstationNodeDto> substationDtos,
            IReadOnlyDictionary<Guid, CimBayNodeDto> bayDtoDict,                
            IReadOnlyDictionary<Guid, CimVoltageLevelNodeDto> voltageLevelDtoDict,
            IReadOnlyList<CimEquipmentNodeDto> equipmentDtos,
            IReadOnlyDictionary<Guid, IReadOnlyCollection<Guid>> transformerVoltageIds)
        {
            // 1. Маппимо і будуємо словник підстанцій
            var substationDict = substationDtos.ToDictionary(
                dto => dto.Id,
                dto => dto.MapToEntity()
            );
            // Shared by every equipment item with no substation id or an unknown one; it is
            // returned only if something was attached to it.
            var dummySub = CimSubstationNode.CreateDummy();          
            var voltageLevelDict = new Dictionary<(CimSubstationNode sub, Guid? vId), CimVoltageLevelNode>();
            var bayDict = new Dictionary<(CimVoltageLevelNode vl, Guid? bayId), CimBayNode>();

            // Активне устаткування
            foreach (var eqDto in equipmentDtos)
            {
                // Coupling devices and lines get no node at all.
                if (eqDto.ClassId.IsIgnoredForTree()) continue;

                var subNode = GetSubstationNode(eqDto.ZsubId, substationDict, dummySub);
                // A transformer winding may yield several voltage ids or none; with none, the item
                // appears nowhere in the tree.
                var voltageIds = GetVoltageIdsForEquipment(eqDto, transformerVoltageIds);

                foreach (var voltageId in voltageIds)
                {
                    var vlNode = GetOrAddVoltageLevelNode(voltageId, voltageLevelDtoDict, subNode, voltageLevelDict);
                    var bayNode = GetOrAddBayNode(eqDto.BayId, bayDtoDict, vlNode, bayDict); // Передаємо DTO-словник
                    // Mapped once per voltage id, so a winding with two voltage ids yields two
                    // separate equipment nodes, one under each voltage level's bay.
                    var equipmentNode = eqDto.MapToEntity();
                    equipmentNode.Parent = bayNode;
                    bayNode.Children.Add(equipmentNode);
                }
            }

            // 9. Формуємо фінальний список
            var result = new List<CimSubstationNode>();
            // The dummy substation goes first, ahead of all real substations.
            if (dummySub.Children.Count > 0)
                result.Add(dummySub);

            // Substations keep their input order and are listed even when no equipment was
            // attached to them.
            foreach (var subDto in substationDtos)
                result.Add(substationDict[subDto.Id]);

            // 10. Сортування
            foreach (var sub in result)
            {
                // OfType keeps only voltage level children, so anything else in the list is
                // dropped; equal voltages keep insertion order because OrderByDescending is
                // stable.
                var sortedVLs = sub.Children.OfType<CimVoltageLevelNode>().OrderByDescending(v => v.VoltageInVolts).ToList();
                sub.Children.Clear();
                sub.Children.AddRange(sortedVLs);

                foreach (var vl in sortedVLs)
                {
                    // Equipment under each bay is not sorted and stays in equipment input order.
                    var sortedBays = vl.Children.OfType<CimBayNode>().OrderBy(b => b.Name).ToList();
                    vl.Children.Clear();
                    vl.Children.AddRange(sortedBays);
                }
            }

            return result;
        }

        private static CimSubstationNode GetSubstationNode(
            Guid? zsubId,
            IReadOnlyDictionary<Guid, CimSubstationNode> substationDict,
            CimSubstationNode fallbackSubstation)
        {
            // A null id and an id missing from the dictionary both fall back to the dummy
            // substation.
            if (zsubId.HasValue && substationDict.TryGetValue(zsubId.Value, out var node))
                return node;
            return fallbackSubstation;
        }

        private static CimVoltageLevelNode GetOrAddVoltageLevelNode(
            Guid? voltageId,
            IReadOnlyDictionary<Guid, CimVoltageLevelNodeDto> voltageLevelDtoDict,
            CimSubstationNode substationNode,
            Dictionary<(CimSubstationNode, Guid?), CimVoltageLevelNode> voltageLevelDict)
        {
            var key = (substationNode, voltageId);
            if (voltageLevelDict.TryGetValue(key, out var vlNode))
                return vlNode;

            // A missing or unknown voltage id gives one fresh dummy per substation, cached under
            // the same key so later items reuse it.
            vlNode = (voltageId.HasValue && voltageLevelDtoDict.TryGetValue(voltageId.Value, out var dto))
                ? dto.MapToEntity()
                : CimVoltageLevelNode.CreateDummy();

            vlNode.Parent = substationNode;
            substationNode.Children.Add(vlNode);
            voltageLevelDict[key] = vlNode;
            return vlNode;
        }

        private static CimBayNode GetOrAddBayNode(
            Guid? bayId,
            IReadOnlyDictionary<Guid, CimBayNodeDto> bayDtoDict,
            CimVoltageLevelNode voltageNode,
            Dictionary<(CimVoltageLevelNode, Guid?), CimBayNode> bayDict)
        {
            var key = (voltageNode, bayId);
            if (bayDict.TryGetValue(key, out var bayNode))
                return bayNode;

            // Equipment with no bay id, or one not among the bay DTOs, shares one dummy bay per
            // voltage level node.
            bayNode = (bayId.HasValue && bayDtoDict.TryGetValue(bayId.Value, out var dto))
                ? dto.MapToEntity()
                : CimBayNode.CreateDummy();

            bayNode.Parent = voltageNode;
            voltageNode.Children.Add(bayNode);
            bayDict[key] = bayNode;
            return bayNode;
        }

        private static IEnumerable<Guid> GetVoltageIdsForEquipment(
            CimEquipmentNodeDto dto,
            IReadOnlyDictionary<Guid, IReadOnlyCollection<Guid>> transformerVoltageIds)
        {
            if (dto.ClassId == CimClassId.TransformerWinding)
            {
                if (!transformerVoltageIds.TryGetValue(dto.Id, out var voltageIds))
                    return Array.Empty<Guid>();

                // Distinct stops a repeated voltage id from adding the same winding twice to one
                // bay.
                return voltageIds.Distinct();
            }

            return new[] { dto.BaseVoltageId };
        }
    }
}
