/*
 * A note attached to one event, identified by Elix, with optional event and note times, a comment,
 * and an optional tag Guid and name.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    public class TmEventNotesDto
    {
        public TmEventElix Elix { get; set; }

        public DateTime? EventTime { get; set; }

        public string Comment { get; set; }

        public DateTime? Time { get; set; }

        public Guid? TagId { get; set; }

        public string TagName { get; set; }
    }
}
