/*
 * Carries a list of equipment entries. Each entry has a Guid, an optional name, a Tob triple and a
 * status address and name, and builds its display label from whichever of these is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Utils;

namespace AppBaseNs.DataServices
{
    public class CimEquipmentTrace
    {
        public List<CimEquipmentInfo> Equipment { get; set; }
    }


    public class CimEquipmentInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }        

        public int TobScheme { get; set; }
        public int TobType { get; set; }
        public int TobObject { get; set; }

        public string TmStatusAddr { get; set; }
        public string TmStatusName { get; set; }

        /// <summary>
        /// The label falls back in order: Name, then TmStatusName, then the GetDescription text for
        /// TobType read as a ModusElement. For example, an empty Name with a null TmStatusName
        /// gives the enum description.
        /// </summary>
        public string DisplayName {
            get
            {
                if (string.IsNullOrEmpty(this.Name))
                {                   
                    return !string.IsNullOrEmpty(this.TmStatusName)
                        ? this.TmStatusName.ToString()
                        : EnumExtensions.GetDescription((ModusElement)this.TobType);
                }

                return this.Name;
            }
        }
    }
}
