/*
 * Plain DTO linking an equipment Guid with two integer values, TmRole and Tma.
 */
using System;
using System.ComponentModel.DataAnnotations;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Data
{
    public class EquipmentTmStatusDto
    {
        public Guid EquipmentId { get; set; }
        public int TmRole { get; set; }
        public int Tma { get; set; }
    }
}
