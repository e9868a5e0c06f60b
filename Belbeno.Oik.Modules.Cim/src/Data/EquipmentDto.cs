/*
 * Plain data holders sharing one base record of a Guid key, class id, category, name and optional
 * Guid references and voltage; two subclasses add links to terminals and other equipment.
 */
using System;

namespace Belbeno.Oik.Modules.Cim.Data;

public class EquipmentBaseDto
{
    public Guid Id { get; set; }

    public int ClassId { get; set; }

    public short Category { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Nullable Guid references hold null when unset, and nothing here keeps them consistent with
    /// one another.
    /// </summary>
    public Guid? ContainerId { get; set; }

    public Guid? SubstationId { get; set; }

    public Guid? VoltageLevelId { get; set; }

    public Guid? BayId { get; set; }

    public Guid? BaseVoltageId { get; set; }

    public int? VoltageInVolts { get; set; }
}

public class EquipmentDto: EquipmentBaseDto
{
    /// <summary>
    /// Declared separately in each subclass because the base record has no such field.
    /// </summary>
    public Guid AuxTerminalId { get; set; }

    /// <summary>
    /// Stays null unless assigned, since no initializer creates an empty array.
    /// </summary>
    public Guid[] Terminals { get; set; }
}

public class AuxiliaryEquipmentDto : EquipmentBaseDto
{
    public Guid AuxTerminalId { get; set; }

    public Guid ConductingEquipmentId { get; set; }

    public int TerminalSequenceNumber { get; set; }
}
