/*
 * A flattened event row with number, time, texts, user, acknowledgement fields and an int
 * importance.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System;

namespace AppBaseNs.DataServices
{
    public class TmUnionEventDto
    {
        public string Num { get; set; }
        public DateTime? Time { get; set; }
        public string Text { get; set; }
        public string StateString { get; set; }
        public string TypeString { get; set; }
        public string Username { get; set; }
        public bool IsAcked { get; set; }
        public DateTime? AckTime { get; set; }
        public string AckUser { get; set; }
        public int Importance { get; set; }
        /// <summary>
        /// Both names are computed from Importance through TmEvent on every read, so setting
        /// Importance is enough to change them.
        /// </summary>
        public string ImportanceName => TmEvent.ImportanceToName(Importance);
        public string ImportanceAlias => TmEvent.ImportanceToAlias(Importance);
    }
}
