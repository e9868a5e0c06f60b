/*
 * Plain data holder pairing a Guid key with an optional voltage value.
 */
using System;

namespace Belbeno.Oik.Modules.Cim.Data;

public class BaseVoltageDto
{
    public Guid Id { get; set; }

    public int? VoltageInVolts { get; set; }
}
