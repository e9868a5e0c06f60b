/*
 * Pairs an equipment Guid with a base-voltage Guid.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class CimEquipmentTerminalDto
    {
        public Guid EquipmentId { get; set; }        
        public Guid BaseVoltageId { get; set; }
    }
}
