/*
 * Plain data holders built on a base record with a Guid key, integer class id and name; three
 * subclasses reuse it and add optional Guid references and a voltage.
 */
using System;

namespace Belbeno.Oik.Modules.Cim.Data;

public class CimResourceDto
{
    public Guid Id { get; set; }

    public int ClassId { get; set; }

    public string Name { get; set; }
}

/// <summary>
/// Adds no members, so it carries only the inherited base fields.
/// </summary>
public class SubstationDto: CimResourceDto
{
}

public class VoltageLevelDto: CimResourceDto
{
    public Guid? SubstationId { get; set; }
    public Guid? BaseVoltageId { get; set; }
    public int? VoltageInVolts { get; set; }
}

public class BayDto: CimResourceDto
{
    public Guid? SubstationId { get; set; }
    public Guid? VoltageLevelId { get; set; }
}
