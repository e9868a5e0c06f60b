/*
 * Plain data holders extending the shared resource base with optional Guid links, a sequence
 * number and Guid arrays of related record ids.
 */
using System;

namespace Belbeno.Oik.Modules.Cim.Data;

public class TerminalDto: CimResourceDto
{
    public Guid? EquipmentId { get; set; }

    public int? SequenceNumber { get; set; }

    public Guid? CnId { get; set; }

    public Guid? TransformerEnd { get; set; }

    /// <summary>
    /// Stays null unless assigned, since no initializer creates an empty array.
    /// </summary>
    public Guid[] AuxEquipments { get; set; }
}

public class ConnectivityNodeDto: CimResourceDto
{
    public Guid? ContainerId { get; set; }

    public Guid[] Terminals { get; set; }
}
