/*
 * Data behind second-tree nodes: a shared base with id, class info and name, plus types for
 * conducting equipment, auxiliary equipment and telemetry status links built from database DTOs.
 * Name is read through the virtual GetName, so the status type derives its label from its TmStatus
 * instead of a stored name.
 */
using System;
using Belbeno.Oik.Modules.Cim.Data;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    internal abstract class NodeData
    {
        public Guid Id { get; set; }
        public CimClassInfo ClassInfo { get; set; }

        private string _name;

        public string Name
        {
            // Reads go through GetName, so in TmStatusData a value set here is never returned.
            get => this.GetName();
            set => _name = value;
        }

        protected virtual string GetName()
        {
            return _name;
        }
    }

    internal class ConductingEquipmentData : NodeData
    {
        public ConductingEquipmentData(EquipmentBaseDto dto)
        {
            this.Id = dto.Id;
            this.Name = dto.Name;
        }
    }

    internal class AuxiliaryEquipmentData : NodeData
    {
        public AuxiliaryEquipmentData(AuxiliaryEquipmentDto dto)
        {
            this.Id = dto.Id;
            this.Name = dto.Name;
            this.TerminalSequenceNumber = dto.TerminalSequenceNumber;
        }

        public ConductingEquipmentData ConductingEquipment { get; set; }
        public int TerminalSequenceNumber { get; set; }
    }

    internal class TmStatusData : NodeData
    {
        public ConductingEquipmentData ConductingEquipment { get; }
        public ConductingEquipmentTmStatusRole TmRole { get; }
        public uint Tma { get; }

        public TmStatus TmStatus { get; }
        public string TmRoleAsString => this.TmRole.GetDescription();

        public TmStatusData(EquipmentTmStatusDto dto, ConductingEquipmentData conductingEquipment)
        {
            TmRole = (ConductingEquipmentTmStatusRole)dto.TmRole;
            Tma = (uint)dto.Tma;
            ConductingEquipment = conductingEquipment;

            // Builds a status object addressed only by type and Tma; when loaded by
            // T2Model.LoadDirectEquipments its other properties are filled later by the batched
            // tag update.
            TmStatus = new TmStatus(new TmAddr(TmType.Status, this.Tma));
        }

        public TmStatusData(ConductingEquipmentData conductingEquipment, ConductingEquipmentTmStatusRole tmRole, TmStatus tmStatus)
        {
            this.TmRole = tmRole;
            this.ConductingEquipment = conductingEquipment;
            this.TmStatus = tmStatus;
            // Takes Tma from the existing status's address, so the stored address and Tma agree.
            this.Tma = tmStatus.TmAddr.ToInteger();
        }

        protected override string GetName()
        {
            // Uses the status name, or an empty name when that is null, and falls back to the Tma
            // number only when there is no status object.
            return TmStatus != null ? TmStatus.Name ?? "" : Tma.ToString();
        }
    }
}
