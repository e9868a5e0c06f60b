/*
 * Links one equipment Guid to a TmTag, recording the TmRole it plays and an integer Tma value.
 */
namespace Belbeno.Oik.Modules.Scheme.CimModel
{
    using AppBaseNs.DataServices;
    using Belbeno.Oik.Tm.Interfaces;
    using System;

    public class CimBinding
    {
        public Guid EquipmentId { get; set; }
        public CimTmRole TmRole { get; set; }
        public int Tma { get; set; }
        public TmTag TmTag { get; set; }
    }
}
