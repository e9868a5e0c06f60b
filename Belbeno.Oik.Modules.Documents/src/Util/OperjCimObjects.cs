/*
 * Fills the equipment and substation names of a record from lookup dictionaries of CIM nodes keyed
 * by Guid. FillNames completes whatever ids the record already holds, while BindEquipment replaces
 * the binding with another equipment node; both take the equipment name from NameOf.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Documents.Models;
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Documents.Util
{
    /// <summary>
    /// Заполнение и привязка CIM-объекта в записи списка аварийных режимов и ремонтов (АСФОН/АОПО).
    /// </summary>
    public static class OperjCimObjects
    {
        public static void FillNames(OperjRecord record,
            IReadOnlyDictionary<Guid, CimEquipmentNode> equipment,
            IReadOnlyDictionary<Guid, CimSubstationNode> substations)
        {
            if (record == null)
                return;

            if (record.EquipmentId.HasValue && equipment != null && equipment.TryGetValue(record.EquipmentId.Value, out var node))
            {
                record.EquipmentName = NameOf(node);
                // A substation id already on the record is kept; only a missing one is taken from
                // the equipment node, and the name lookup below uses whichever id remains.
                if (!record.SubstationId.HasValue && node.SubstationId.HasValue)
                    record.SubstationId = node.SubstationId;
            }

            if (record.SubstationId.HasValue && substations != null &&
                substations.TryGetValue(record.SubstationId.Value, out var sub))
                record.SubstationName = sub.Name;
        }

        public static bool BindEquipment(OperjRecord record, Guid equipmentId,
            IReadOnlyDictionary<Guid, CimEquipmentNode> equipment,
            IReadOnlyDictionary<Guid, CimSubstationNode> substations)
        {
            // An unknown id returns false and leaves the record untouched, so the caller can tell
            // that the bind failed.
            if (record == null || equipment == null || !equipment.TryGetValue(equipmentId, out var node))
                return false;

            record.EquipmentId = equipmentId;
            record.EquipmentName = NameOf(node);
            record.SubstationId = node.SubstationId;
            // Unlike FillNames, an unresolved substation clears the name to empty instead of
            // keeping the old value.
            record.SubstationName = node.SubstationId.HasValue && substations != null &&
                substations.TryGetValue(node.SubstationId.Value, out var sub)
                ? sub.Name
                : string.Empty;
            return true;
        }

        private static string NameOf(CimEquipmentNode node)
        {
            // Falls back to Description when Name is null or empty.
            return string.IsNullOrEmpty(node.Name) ? node.Description : node.Name;
        }
    }
}
