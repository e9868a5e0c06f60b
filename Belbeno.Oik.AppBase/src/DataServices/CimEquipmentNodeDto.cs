/*
 * One equipment record with its Guid, CIM class, name, base voltage, bus name and a scheme item
 * type number.
 */
using Belbeno.Oik.Tm.Interfaces;
using System;

namespace AppBaseNs.DataServices
{
    public class CimEquipmentNodeDto
    {
        public Guid Id { get; set; }
        public CimClassId ClassId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ZsubId and BayId are nullable, so either link may be absent.
        /// </summary>
        public Guid? ZsubId { get; set; }            
        public Guid BaseVoltageId { get; set; }
        public Guid? BayId { get; set; }       
        public string BusName { get; set; }
        public int SchemeItemType { get; set; }
    }
}
