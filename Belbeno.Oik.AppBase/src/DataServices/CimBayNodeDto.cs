/*
 * A bay node record with its own Guid, the ZsubId and base-voltage Guids, and an Nkey string.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class CimBayNodeDto
    {
        public Guid Id { get; set; }
        public Guid ZsubId { get; set; }        
        public Guid BaseVoltageId { get; set; }
        public string Nkey { get; set; }
    }
}
