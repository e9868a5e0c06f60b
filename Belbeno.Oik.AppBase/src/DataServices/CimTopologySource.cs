/*
 * Pairs an equipment entry with a count of affected equipment and a flag marking a portable
 * source.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{    
    public class CimTopologySource
    {
        public CimEquipmentInfo Equipment { get; set; }
        public int AffectedEquipmentCount { get; set; }
        public bool IsPortableSource { get; set; }      
    }   
}
