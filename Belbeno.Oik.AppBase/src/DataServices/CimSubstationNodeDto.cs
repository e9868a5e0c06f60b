/*
 * A substation node record with its Guid, Nkey, name and an optional home scheme number.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class CimSubstationNodeDto
    {
        public Guid Id { get; set; }
        public string Nkey { get; set; }
        public string Name { get; set; }       
        public int? HomeSchemeId { get; set; }
    }
}
