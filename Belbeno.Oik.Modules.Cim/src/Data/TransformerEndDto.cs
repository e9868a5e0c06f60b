/*
 * Plain data holder extending the shared resource base with three optional Guid references.
 */
using System;

namespace Belbeno.Oik.Modules.Cim.Data;

public class TransformerEndDto : CimResourceDto
{
    public Guid? TransformerId { get; set; }

    public Guid? TerminalId { get; set; }

    public Guid? BaseVoltageId { get; set; }
}
