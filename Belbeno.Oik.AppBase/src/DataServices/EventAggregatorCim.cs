/*
 * Two distinct types with the same fields, an equipment Guid and a name, so that code can tell
 * them apart by type alone.
 */
using System;

namespace AppBaseNs.DataServices
{  
    public class EventAggregatorCimGuid
    {
        public Guid EquipmentId { get; set; }
        public string Name { get; set; }
    }

    public class EventAggregatorCimEquipment
    {
        public Guid EquipmentId { get; set; }
        public string Name { get; set; }
    }    
}
